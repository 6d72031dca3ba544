/*
 * Checks that RoutedPasswordManager keeps the first password stored under a key and refuses a
 * second Add. It hands the password out once, then returns null.
 */
using jalriZa.API.Utopia.Logic;
using Xunit;

namespace jalriZaAPI.Tests
{
    public class RoutedPasswordManagerTests
    {
        [Fact]
        public void PasswordIsReadOnceAndTheFirstOneWins()
        {
            Assert.True(RoutedPasswordManager.Add("upload-17", "first"));
            Assert.False(RoutedPasswordManager.Add("upload-17", "second"));

            Assert.Equal("first", RoutedPasswordManager.Retrieve("upload-17"));
            Assert.Null(RoutedPasswordManager.Retrieve("upload-17"));
        }
    }
}
