using System;
using System.Collections.Generic;
using System.Linq;
using ixveDor.Api;
using ixveDor.Classes;
using ShareFileStandIn;
using Xunit;

namespace ixveDor.Tests
{
    /// <summary>The branches the jobs of part 002 rest on.</summary>
    public class ShareFileApiBranchTests : StandInTest
    {
        // Tokens the stand-in does not know: any request made with them fails.
        static readonly AccessTokensModel Unknown = new AccessTokensModel { AccessToken = "none", Subdomain = "sampledev", Appcp = "sharefile.com" };

        [Theory]
        [InlineData(null, null, "box,top,allshared,FavoriteFolders")]
        [InlineData(null, "folder", "top")]
        [InlineData(null, "file", "box,top")]
        public void GetFolderContent_RootAndSharingModes_ListReservedItemsWithoutARequest(string folderId, string sharing, string expected)
        {
            // Each case succeeds with Unknown tokens, so these lists come from fixed reserved
            // items. The root (null id) gives all four in order, sharing mode "folder" gives only
            // top, and "file" gives box and top.
            Assert.Equal(expected, String.Join(",", Api.GetFolderContent(Unknown, folderId, sharing).Select(x => x.Id)));
        }

        [Fact]
        public void GetFolderContent_ReservedIdsReachTheirFolders()
        {
            var mine = Api.CreateFolder(Tokens, "Mine", "top");
            var bob = Login("bob@example.com", "pw-bob", "sampledev");
            // Bob's folder under allshared appears in ann's allshared listing, while top shows
            // only ann's own folder. Box is empty because nothing was created there.
            var common = Api.CreateFolder(bob, "Common", "allshared");
            Assert.Equal(new[] { mine }, Api.GetFolderContent(Tokens, "top", null).Select(x => x.Id));
            Assert.Equal(new[] { common }, Api.GetFolderContent(Tokens, "allshared", null).Select(x => x.Id));
            Assert.Empty(Api.GetFolderContent(Tokens, "box", null));
        }

        [Fact]
        public void GetFolderContent_Favorites_StripsTheUserPartOfTheIds()
        {
            var a = Api.CreateFolder(Tokens, "A", "top");
            var b = Api.CreateFolder(Tokens, "B", a);
            Service.AddFavorite("ann@example.com", b);
            // The favorite's Id must equal the plain folder id b, so GetFolder can resolve it
            // directly.
            var favorite = Api.GetFolderContent(Tokens, "FavoriteFolders", null).Single();
            Assert.Equal(new object[] { b, "B", true }, new object[] { favorite.Id, favorite.FileName, favorite.IsFolder });
            Assert.Equal("B", Api.GetFolder(Tokens, favorite.Id).FileName);
        }

        [Fact]
        public void GetFolders_FavoritesTrail_StartsWithFavoritesOverEitherRoot()
        {
            var a = Api.CreateFolder(Tokens, "A", "top");
            var b = Api.CreateFolder(Tokens, "B", a);
            var common = Api.CreateFolder(Tokens, "Common", "allshared");
            var inHome = new[] { "FavoriteFolders", b };
            var inShared = new[] { "FavoriteFolders", common };
            var homeTrail = Api.GetFolders(Tokens, inHome);
            var sharedTrail = Api.GetFolders(Tokens, inShared);
            Assert.Same(ShareFileReservedItemModels.FavoriteFolders, homeTrail[0]);
            Assert.Equal(new[] { "B" }, homeTrail.Skip(1).Select(x => x.FileName));
            Assert.Equal(new[] { "Common" }, sharedTrail.Skip(1).Select(x => x.FileName));
            // GetFolders rewrites the caller's array: the FavoriteFolders entry is replaced with
            // the root the folder lies under. The returned trail still starts with the reserved
            // FavoriteFolders item.
            Assert.Equal(new[] { "top", "allshared" }, new[] { inHome[0], inShared[0] });
            Assert.Same(ShareFileReservedItemModels.FavoriteFolders, Api.GetFolders(Unknown, new[] { "FavoriteFolders" }).Single());
        }

        [Fact]
        public void CreateFolder_TakenName_CountsUpFromTheOriginal()
        {
            var parent = Api.CreateFolder(Tokens, "P", "top");
            var names = Enumerable.Range(0, 3).Select(i => Api.GetItem(Tokens, Api.CreateFolder(Tokens, "Report", parent)).FileName).ToList();
            // "Report old" only starts with the name, so it must not shift the numbering. Three
            // creations give Report, Report (1), Report (2), and a fourth gives Report (3).
            Api.CreateFolder(Tokens, "Report old", parent);
            Assert.Equal(new[] { "Report", "Report (1)", "Report (2)" }, names);
            Assert.Equal("Report (3)", Api.GetItem(Tokens, Api.CreateFolder(Tokens, "Report", parent)).FileName);
        }

        /// <summary>
        /// The cases are a wrong password, an unknown user, and cy, whose account belongs to
        /// otherco, logging in at sampledev; all give the same message.
        /// </summary>
        [Theory]
        [InlineData("ann@example.com", "wrong", "sampledev")]
        [InlineData("nobody@example.com", "pw-ann", "sampledev")]
        [InlineData("cy@example.com", "pw-cy", "sampledev")]
        public void Authenticate_WrongCredentials_ThrowInvalidPassword(string user, string password, string subdomain)
        {
            var e = Assert.Throws<InvalidPasswordException>(() => Login(user, password, subdomain));
            Assert.Equal("Invalid user name or password.", e.Message);
        }

        [Fact]
        public void GetShareFileVersions_OnlyTheNewestCountsAsCurrent()
        {
            var v1 = Upload("top", "a.txt", "one");
            var v2 = Upload("top", "a.txt", "two");
            var v3 = Upload("top", "a.txt", "three");
            // Uploading the same name three times keeps one file with versions. Asked from the
            // oldest id, they come newest first, split on '|' with the id in field 0 and the
            // current flag in field 3.
            var versions = Api.GetShareFileVersions(Tokens, v1).Select(x => x.Split('|')).ToList();
            Assert.Equal(new[] { v3, v2, v1 }, versions.Select(x => x[0]));
            Assert.Equal(new[] { "True", "False", "False" }, versions.Select(x => x[3]));
            Assert.Equal("three", Read(Api.GetFolderContent(Tokens, "top", null).Single().Id));
        }

        [Fact]
        public void Search_KeepsResultsBelowOrEqualToTheParents()
        {
            var a = Api.CreateFolder(Tokens, "plan A", "top");
            var b = Api.CreateFolder(Tokens, "B", "top");
            var inA = Upload(a, "plan.txt", "1");
            Upload(b, "plan.txt", "2");
            Api.CreateFolder(Login("bob@example.com", "pw-bob", "sampledev"), "plans", "allshared");
            // With parent a, only folder a itself (named "plan A") and the file inside it match.
            // The file under B and bob's "plans" folder under allshared are left out.
            Assert.Equal(new[] { a, inA }, Api.Search(Tokens, "plan", new List<string> { a }, 10).Select(x => x.Id));
        }

        [Fact]
        public void ValidateShareFileFolderAccess_UnseenItem_GivesThePermissionMessage()
        {
            var cy = Login("cy@example.com", "pw-cy", "otherco");
            var foreign = Api.CreateFolder(cy, "Private", "top");
            foreach (var id in new[] { foreign, "fo999999" })
            {
                // A folder of another subdomain and an id that does not exist both give a plain
                // Exception with the permission message, wrapping the "Item not found" error.
                var e = Assert.Throws<Exception>(() => Api.ValidateShareFileFolderAccess(Tokens, id));
                Assert.Equal("You don't have permission to access this ShareFile item.", e.Message);
                Assert.Contains("Item not found", e.InnerException.Message);
            }
            // Bad tokens give UnauthorizedAccessException directly, not the wrapped permission
            // message.
            Assert.Equal("Invalid or expired access token",
                Assert.Throws<UnauthorizedAccessException>(() => Api.ValidateShareFileFolderAccess(Unknown, foreign)).Message);
        }
    }
}
