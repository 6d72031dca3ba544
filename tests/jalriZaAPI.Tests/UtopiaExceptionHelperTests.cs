/*
 * Feeds GetExceptionFromResponse four body shapes: a typed error_message, a Message object, an
 * error field and plain text. It expects the readable message of each back, with the escaped
 * quotes around the node id dropped in the first case.
 */
using jalriZa.API.SecureDrawer;
using Xunit;

namespace jalriZaAPI.Tests
{
    public class UtopiaExceptionHelperTests
    {
        [Theory]
        [InlineData("{\"error_type\":1,\"error_id\":3,\"error_message\":\"Node \\\"6\\\" is locked\"}", "Node 6 is locked")]
        [InlineData("{\"Message\":\"Authorization has been denied\"}", "Authorization has been denied")]
        [InlineData("{\"error\":\"invalid_grant\"}", "invalid_grant")]
        [InlineData("Service Unavailable", "Service Unavailable")]
        public void EachErrorBodyShapeGivesItsMessage(string body, string message)
        {
            Assert.Equal(message, UtopiaExceptionHelper.GetExceptionFromResponse(body));
        }
    }
}
