/*
 * Checks the serializer extensions on an SdUserGroupInfo sample written as XML and as JSON.
 * Deserialize reads the format its media type names, and with "none" it accepts either body. A
 * named format is not retried as the other, so JSON read as text/xml gives null. The tests also
 * check that Newtonsoft picks the TimeTrigger subtype of a NodeTrigger's trigger and that
 * Serialize writes compact JSON.
 */
using efcCore.Classes.Util.SecureDrawer;
using jalriZa.API.APIUtils;
using jalriZa.API.Utopia.DataClasses;
using jalriZa.API.Utopia.Enums;
using Newtonsoft.Json;
using Xunit;

namespace jalriZaAPI.Tests
{
    public class SerializerTests
    {
        const string Xml = "<?xml version=\"1.0\"?><SdUserGroupInfo><id>5</id><name>Sales</name></SdUserGroupInfo>";
        const string Json = "{\"id\":5,\"name\":\"Sales\"}";

        [Theory]
        [InlineData(Xml, "text/xml")]
        [InlineData(Json, "application/json")]
        [InlineData(Xml, "none")]
        [InlineData(Json, "none")]
        public void DeserializeReadsTheFormatNamedOrFound(string body, string mediaType)
        {
            var group = body.Deserialize<SdUserGroupInfo>(mediaType);

            Assert.Equal(5, group.id);
            Assert.Equal("Sales", group.name);
        }

        [Fact]
        public void NamedFormatIsNotGuessed()
        {
            Assert.Null(Json.Deserialize<SdUserGroupInfo>("text/xml"));
        }

        [Fact]
        public void TimeTrigger_ReadThroughTheBaseType_KeepsLockAndProtection()
        {
            // The assertions below expect triggerType 1 to select TimeTrigger, and protectionLevel
            // 2 to read back as ProtectionLevelEnum.Delete.
            var trigger = JsonConvert.DeserializeObject<NodeTrigger>("{\"trigger\":{\"triggerType\":1,\"isLocked\":true,\"protectionLevel\":2}}").Trigger;

            Assert.IsType<TimeTrigger>(trigger);
            Assert.Equal(new object[] { true, ProtectionLevelEnum.Delete }, new object[] { trigger.IsLocked, trigger.ProtectionLevel });
        }

        [Fact]
        public void SerializeWritesJson()
        {
            // The result is compared exactly with Json, so the id-then-name order and the absence
            // of whitespace are both expected.
            Assert.Equal(Json, new SdUserGroupInfo { id = 5, name = "Sales" }.Serialize());
        }
    }
}
