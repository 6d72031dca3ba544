using efcCore.Classes.Util.SecureDrawer;
using jalriZa.API.APIUtils;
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
        public void SerializeWritesJson()
        {
            Assert.Equal(Json, new SdUserGroupInfo { id = 5, name = "Sales" }.Serialize());
        }
    }
}
