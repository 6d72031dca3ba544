/*
 * Checks how AuthTokenUtils splits colon-separated client tokens. A token of exactly two parts
 * counts as legacy, while the four-part form holds the access token, refresh token, account id and
 * user id by position. Missing positions yield null for strings and 0 for numbers rather than
 * throwing.
 */
using jalriZa.API.APIUtils;
using Xunit;

namespace jalriZaAPI.Tests
{
    public class AuthTokenUtilsTests
    {
        [Theory]
        [InlineData("legacyToken:secret", true)]
        [InlineData("access:refresh:7:42", false)]
        [InlineData("access", false)]
        public void OnlyTwoPartTokensAreLegacy(string token, bool legacy)
        {
            // A single-part token is not legacy either, so only exactly two parts qualify.
            Assert.Equal(legacy, AuthTokenUtils.IsLegacyAuthToken(token));
        }

        [Fact]
        public void ClientTokenPartsAreReadByPosition()
        {
            const string token = "access:refresh:7:42";

            Assert.Equal("access", AuthTokenUtils.GetAccessTokenFromClientToken(token));
            Assert.Equal("refresh", AuthTokenUtils.GetRefreshTokenFromClientToken(token));
            Assert.Equal(7, AuthTokenUtils.GetAccountIdFromClientToken(token));
            Assert.Equal(42, AuthTokenUtils.GetUserIdFromClientToken(token));
        }

        [Fact]
        public void MissingPartsGiveNullOrZero()
        {
            Assert.Null(AuthTokenUtils.GetRefreshTokenFromClientToken("access"));
            Assert.Equal(0, AuthTokenUtils.GetAccountIdFromClientToken("access:refresh"));
            Assert.Equal(0, AuthTokenUtils.GetUserIdFromClientToken("access:refresh:7"));
        }
    }
}
