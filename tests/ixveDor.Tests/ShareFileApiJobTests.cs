/*
 * Exercises each ShareFileApi call against a freshly seeded local ShareFile service, using the
 * signed-in Tokens and the upload and read helpers from the base class. Most tests create their
 * own folders under the "top" alias, act through Api, and then check the result in one of two
 * ways: by reading it back through other Api calls, or by inspecting the mails and shares that
 * Service recorded. The base constructor reseeds Service before every test, so the tests can rely
 * on the home folder, mails and shares being empty at the start. That is why they use Single() on
 * them freely.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ixveDor.Classes;
using ixveDor.Utils;
using Newtonsoft.Json.Linq;
using ShareFile.Api.Models;
using ShareFileStandIn;
using Xunit;

namespace ixveDor.Tests
{
    /// <summary>One test per job of part 002, through ShareFileApi against the stand-in.</summary>
    public class ShareFileApiJobTests : StandInTest
    {
        [Fact]
        public void Authenticate_ReturnsTheAccountsTokens()
        {
            // The subdomain is the one passed to Login in the base constructor. Together with
            // Appcp it forms the host that share links are built on, as checked in
            // ShareFileWithLink_UploadsAndReturnsTheLink.
            Assert.Equal("sampledev", Tokens.Subdomain);
            Assert.Equal("sharefile.com", Tokens.Appcp);
            Assert.False(String.IsNullOrEmpty(Tokens.AccessToken));
            // The stand-in grants 28800 s; the model keeps one minute less.
            Assert.InRange((Tokens.TokenExpiration.Value - DateTime.UtcNow).TotalSeconds, 28800 - 65, 28800 - 55);
            // A real call made with the new token shows the service accepts it. It also shows that
            // "top" resolves to the home folder, whose display name is "My Files & Folders".
            Assert.Equal("My Files & Folders", Api.GetFolder(Tokens, "top").FileName);
        }

        [Fact]
        public void RefreshAccessToken_GivesNewTokensThatWork()
        {
            // Refresh must replace both the access and the refresh token.
            var renewed = Api.RefreshAccessToken(Tokens);
            Assert.NotEqual(Tokens.AccessToken, renewed.AccessToken);
            Assert.NotEqual(Tokens.RefreshToken, renewed.RefreshToken);
            // The renewed tokens must still authorize both a write and a read, so the old tokens
            // are not merely echoed back under new values. CreateFolder returns the new folder's
            // id, which GetFolder then resolves.
            Assert.Equal("Reports", Api.GetFolder(renewed, Api.CreateFolder(renewed, "Reports", "top")).FileName);
        }

        [Fact]
        public void AccessTokensModel_SerializeThenDeserialize_GivesTheSameTokens()
        {
            // Serialize produces XML text with one element per property, and the Contains check
            // pins the AccessToken element name.
            var text = AccessTokensModel.Serialize(Tokens);
            Assert.Contains("<AccessToken>" + Tokens.AccessToken + "</AccessToken>", text);
            var back = AccessTokensModel.Deserialize(text);
            // Packing the values into object arrays checks all six fields in one assertion,
            // including the nullable expiry, which must survive the round trip exactly.
            Assert.Equal(new object[] { Tokens.AccessToken, Tokens.RefreshToken, Tokens.Subdomain, Tokens.Apicp, Tokens.Appcp, Tokens.TokenExpiration },
                new object[] { back.AccessToken, back.RefreshToken, back.Subdomain, back.Apicp, back.Appcp, back.TokenExpiration });
        }

        [Fact]
        public void AccessTokensModel_FromJson_ReadsTheFieldsAndExpiry()
        {
            // The constructor reads snake_case keys from the token JSON. JObject.Parse accepts the
            // unquoted keys and single-quoted strings used here.
            var model = new AccessTokensModel(JObject.Parse(
                "{access_token:'a1',refresh_token:'r1',subdomain:'sampledev',apicp:'sf-api.com',appcp:'sharefile.com',expires_in:3600}"));
            Assert.Equal(new[] { "a1", "r1", "sampledev", "sf-api.com", "sharefile.com" },
                new[] { model.AccessToken, model.RefreshToken, model.Subdomain, model.Apicp, model.Appcp });
            // With expires_in 3600, the model stores now plus 3540 seconds, one minute less. The
            // time left therefore lies between 3535 and 3540, allowing a little for the test's own
            // run time.
            Assert.InRange((model.TokenExpiration.Value - DateTime.UtcNow).TotalSeconds, 3540 - 5, 3540);
        }

        [Fact]
        public void GetFolderContent_OfAFolder_ListsItsChildren()
        {
            var folder = Api.CreateFolder(Tokens, "Reports", "top");
            var sub = Api.CreateFolder(Tokens, "2024", folder);
            var file = Upload(folder, "a.txt", "12345");
            // Passing null as the third argument still lists every child. The expected order is
            // the subfolder, then the file, which matches the order they were created in.
            var content = Api.GetFolderContent(Tokens, folder, null);
            Assert.Equal(new[] { sub, file }, content.Select(x => x.Id));
            Assert.Equal(new[] { true, false }, content.Select(x => x.IsFolder));
            // The file entry's size is the UTF-8 byte count of "12345", which is 5.
            Assert.Equal(5, content[1].SizeInBytes);
        }

        [Fact]
        public void GetFolder_ReturnsTheFolderOrTheHomeForTop()
        {
            var folder = Api.CreateFolder(Tokens, "Reports", "top");
            Assert.Equal("Reports", Api.GetFolder(Tokens, folder).FileName);
            var home = Api.GetFolder(Tokens, "top");
            // The parent of a folder made under "top" equals the home folder's real Id, so "top"
            // is an alias that is resolved to an actual id.
            Assert.Equal(Api.GetParentId(Tokens, folder), home.Id);
            // Reserved ids such as FavoriteFolders return the shared static model instance rather
            // than a fetched copy, hence Assert.Same.
            Assert.Same(ShareFileReservedItemModels.FavoriteFolders, Api.GetFolder(Tokens, "FavoriteFolders"));
        }

        [Fact]
        public void GetFolders_ReturnsTheTrailFromBreadcrumbs()
        {
            var a = Api.CreateFolder(Tokens, "A", "top");
            var b = Api.CreateFolder(Tokens, "B", a);
            // Breadcrumb ids are resolved in order. "top" maps to the reserved MyFilesAndFolders
            // instance, and each later id is fetched as a real folder.
            var trail = Api.GetFolders(Tokens, new[] { "top", a, b });
            Assert.Same(ShareFileReservedItemModels.MyFilesAndFolders, trail[0]);
            Assert.Equal(new[] { "A", "B" }, trail.Skip(1).Select(x => x.FileName));
        }

        [Fact]
        public void GetItem_TellsFilesFromFolders()
        {
            var folder = Api.CreateFolder(Tokens, "Reports", "top");
            var file = Upload(folder, "a.txt", "abc");
            var fileItem = Api.GetItem(Tokens, file);
            // 3L is needed because SizeInBytes is a long; a boxed int 3 would not equal it in the
            // object-array comparison.
            Assert.Equal(new object[] { "a.txt", false, 3L }, new object[] { fileItem.FileName, fileItem.IsFolder, fileItem.SizeInBytes });
            Assert.True(Api.GetItem(Tokens, folder).IsFolder);
            // An empty id gives null instead of throwing. A deleted id behaves differently: it
            // throws, as DeleteFiles_RemovesThemForGood shows.
            Assert.Null(Api.GetItem(Tokens, ""));
        }

        [Fact]
        public void GetParentId_ReturnsTheContainingFolder()
        {
            var folder = Api.CreateFolder(Tokens, "Reports", "top");
            Assert.Equal(folder, Api.GetParentId(Tokens, Upload(folder, "a.txt", "abc")));
        }

        [Fact]
        public void GetShareFileFolderWithChildren_CarriesChildrenAndSize()
        {
            var folder = Api.CreateFolder(Tokens, "Reports", "top");
            Upload(folder, "a.txt", "abc");
            Upload(folder, "b.txt", "defg");
            var model = Api.GetShareFileFolderWithChildren(Tokens, folder);
            Assert.Equal(new[] { "a.txt", "b.txt" }, model.Children.Select(x => x.FileName));
            // The size of 7 is the 3 bytes of "abc" plus the 4 bytes of "defg".
            Assert.Equal(7, model.SizeInBytes);
        }

        [Fact]
        public void GetShareFileFolderSize_SumsTheFilesBelow()
        {
            var folder = Api.CreateFolder(Tokens, "Reports", "top");
            Upload(folder, "a.txt", "abc");
            Upload(Api.CreateFolder(Tokens, "Old", folder), "b.txt", "defgh");
            // The 8 counts "abc" in the folder and "defgh" in the nested Old folder, so the size
            // is summed recursively; a sum over direct children only would give 3.
            Assert.Equal(8, Api.GetShareFileFolderSize(Tokens, folder));
        }

        [Fact]
        public void ValidateShareFileFolderAccess_PassesForTheUsersFolder()
        {
            var folder = Api.CreateFolder(Tokens, "Reports", "top");
            // Record.Exception returns null when the delegate completes, so the test passes only
            // if no exception is thrown for a folder the signed-in user created.
            Assert.Null(Record.Exception(() => Api.ValidateShareFileFolderAccess(Tokens, folder)));
        }

        [Fact]
        public void CreateFolder_MakesTheFolderUnderTheParent()
        {
            var parent = Api.CreateFolder(Tokens, "Reports", "top");
            var id = Api.CreateFolder(Tokens, "2024", parent);
            Assert.Equal(parent, Api.GetParentId(Tokens, id));
            Assert.Equal("2024", Api.GetItem(Tokens, id).FileName);
        }

        [Fact]
        public void UploadFileAngGetItemId_StoresEachFileAndReturnsIdsInOrder()
        {
            // Both files go to "top" in one call, and their ids come back in the same order as the
            // input data.
            var ids = Api.UploadFileAngGetItemId(Tokens, new[] { Data("a.txt", "first"), Data("b.txt", "second") }, "top");
            Assert.Equal(new[] { "a.txt", "b.txt" }, ids.Select(id => Api.GetItem(Tokens, id).FileName));
            // Read downloads each id through GetFile, which shows that the content was stored and
            // not just the names.
            Assert.Equal(new[] { "first", "second" }, ids.Select(Read));
            // The home folder then holds exactly these two files, listed in upload order.
            Assert.Equal(ids, Api.GetFolderContent(Tokens, "top", null).Select(x => x.Id));
        }

        [Fact]
        public void GetFile_WritesTheContentAndReportsProgressIntoImportStatus()
        {
            // 10000 bytes is enough for the progress callback to fire three times during one
            // download.
            var text = new string('x', 10000);
            var id = Upload("top", "big.txt", text);
            var output = new MemoryStream();
            var seen = new List<int>();
            // The status entry is opened before the download and closed after it, the way a caller
            // brackets GetFile.
            ShareFileImportStatus.SetStarted(id, false);
            // The callback stores each progress value in ShareFileImportStatus and records what
            // GetStatus reads back. The test therefore checks the stored status, not the raw
            // callback argument.
            var item = Api.GetFile(Tokens, id, output, s => { ShareFileImportStatus.UpdateStatus(id, s); seen.Add(ShareFileImportStatus.GetStatus(id)); });
            ShareFileImportStatus.SetFinished(id);
            Assert.Equal(text, Encoding.UTF8.GetString(output.ToArray()));
            Assert.Equal("big.txt", item.FileName);
            Assert.Equal(new[] { 40, 81, 100 }, seen);
        }

        [Fact]
        public void ShareFileWithEmail_UploadsAndSendsTheShare()
        {
            var to = new List<string> { "x@example.com" };
            // The argument 3 becomes the share's MaxDownloads, as checked below. The two flags and
            // the 7 are passed but not asserted, and the file is uploaded into "top" before it is
            // shared.
            Api.ShareFileWithEmail(Tokens, "Files", "See these", to, 3, true, false, 7, new[] { Data("a.txt", "abc") }, "top");
            // The service records the send as a single mail of kind "send", sent from the
            // signed-in user's login.
            var mail = Service.Mails.Single();
            // The uploaded file is the only item in the home folder, and the mailed share must
            // point at exactly that item.
            var fileId = Api.GetFolderContent(Tokens, "top", null).Single().Id;
            Assert.Equal(new object[] { "send", "ann@example.com", "Files", "See these", 3 }, new object[] { mail.Kind, mail.From, mail.Subject, mail.Body, mail.Share.MaxDownloads });
            Assert.Equal(to, mail.To);
            Assert.Equal(new[] { fileId }, mail.Share.Items.Select(x => x.Id));
        }

        [Fact]
        public void ShareFileWithLink_UploadsAndReturnsTheLink()
        {
            // The argument 2 and the flags are not asserted here; only the returned link and the
            // shared item are.
            var link = Api.ShareFileWithLink(Tokens, 2, false, false, 7, new[] { Data("a.txt", "abc") }, "top");
            var share = Service.Shares.Single();
            // The returned string is the share's Uri in AbsoluteUri form, hosted on the subdomain
            // and app host from the tokens.
            Assert.Equal(share.Uri.AbsoluteUri, link);
            Assert.StartsWith("https://sampledev.sharefile.com/", link);
            Assert.Equal(Api.GetFolderContent(Tokens, "top", null).Single().Id, share.Items.Single().Id);
        }

        [Fact]
        public void ShareFolderWithEmail_SendsTheFolder()
        {
            var folder = Api.CreateFolder(Tokens, "Reports", "top");
            Api.ShareFolderWithEmail(Tokens, "Folder", "Have a look", new List<string> { "x@example.com" }, 0, false, true, 1, folder);
            // A folder share carries the folder itself as its single item, and nothing is uploaded
            // first.
            Assert.Equal(folder, Service.Mails.Single().Share.Items.Single().Id);
        }

        [Fact]
        public void ShareFolderWithLink_ReturnsTheLinkOfTheFolderShare()
        {
            var folder = Api.CreateFolder(Tokens, "Reports", "top");
            var link = Api.ShareFolderWithLink(Tokens, 0, false, true, 1, folder);
            // Matching on the link ties the returned string to the recorded share whose only item
            // is the folder.
            Assert.Equal(folder, Service.Shares.Single(s => s.Uri.AbsoluteUri == link).Items.Single().Id);
        }

        [Fact]
        public void RequestFileWithEmail_RecordsTheRequest()
        {
            var folder = Api.CreateFolder(Tokens, "Inbox", "top");
            // Two recipients are passed, and the mail must keep them in the same order.
            Api.RequestFileWithEmail(Tokens, folder, "Send me", "Upload here", new List<string> { "x@example.com", "y@example.com" }, 0, false, true, 5);
            var mail = Service.Mails.Single();
            // The folder that receives uploads is read from Share.Parent rather than from
            // Share.Items.
            Assert.Equal(new[] { "request", "Send me", "Upload here", folder }, new[] { mail.Kind, mail.Subject, mail.Body, mail.Share.Parent.Id });
            Assert.Equal(new[] { "x@example.com", "y@example.com" }, mail.To);
        }

        [Fact]
        public void RequestFileWithLink_ReturnsALinkToTheFolder()
        {
            var folder = Api.CreateFolder(Tokens, "Inbox", "top");
            var link = Api.RequestFileWithLink(Tokens, folder, 4, true, false, 2);
            var share = Service.Shares.Single(s => s.Uri.AbsoluteUri == link);
            // The positional 4 comes back as MaxDownloads and the first flag as RequireUserInfo,
            // and the share is of type Request.
            Assert.Equal(new object[] { folder, 4, true, ShareType.Request }, new object[] { share.Parent.Id, share.MaxDownloads, share.RequireUserInfo, share.ShareType });
        }

        [Fact]
        public void Search_FindsByNameWithIdAndSemanticPaths()
        {
            var folder = Api.CreateFolder(Tokens, "Reports", "top");
            var file = Upload(folder, "q1 report.txt", "abc");
            Upload(folder, "notes.txt", "abc");
            var parents = new List<string> { "top" };
            // The match is case-insensitive: "REPORT" finds the folder "Reports" and the file "q1
            // report.txt" but not "notes.txt".
            var found = Api.Search(Tokens, "REPORT", parents, 10);
            Assert.Equal(new[] { folder, file }, found.Select(x => x.Id));
            Assert.Equal(new[] { "top", folder }, found.Select(x => x.ParentId));
            // IdPath chains ids down from "top", while SemanticPath chains display names starting
            // at the home folder's name.
            Assert.Equal("/top/" + folder + "/" + file, found[1].IdPath);
            Assert.Equal("/My Files & Folders/Reports/q1 report.txt", found[1].SemanticPath);
            Assert.Equal(new[] { true, false }, found.Select(x => x.IsFolder));
            // Search rewrites the caller's parents list in place, replacing the "top" alias with
            // the home folder's real id.
            Assert.Equal(Api.GetFolder(Tokens, "top").Id, parents[0]);
        }

        [Fact]
        public void GetShareFileVersions_ListsTheStreamAsIdDateIdCurrent()
        {
            var id = Upload("top", "a.txt", "one");
            // Each version is one string of four '|'-separated fields: the id, a date, the id
            // again and a current flag.
            var parts = Api.GetShareFileVersions(Tokens, id).Single().Split('|');
            Assert.Equal(new[] { id, id, "True" }, new[] { parts[0], parts[2], parts[3] });
            // The date uses month/day/year with 12-hour time and AM/PM, read with the invariant
            // culture. It must be local time within a minute of now.
            var date = DateTime.ParseExact(parts[1], "M/d/yyyy h:m:s tt", CultureInfo.InvariantCulture);
            Assert.InRange((DateTime.Now - date).TotalSeconds, -1, 60);
        }

        [Fact]
        public void SetShareFileCurrentVersion_MakesTheOldContentCurrent()
        {
            var v1 = Upload("top", "a.txt", "one");
            // Uploading the same name into the same folder adds a second version of the one file.
            Upload("top", "a.txt", "two");
            // After making v1 current there are three versions. The first one listed is current,
            // its content is "one", and it is the single item the folder shows.
            Api.SetShareFileCurrentVersion(Tokens, v1);
            var versions = Api.GetShareFileVersions(Tokens, v1);
            var current = versions[0].Split('|')[0];
            Assert.Equal(3, versions.Count);
            Assert.Equal("one", Read(current));
            Assert.Equal(current, Api.GetFolderContent(Tokens, "top", null).Single().Id);
        }

        [Fact]
        public void RenameFile_ChangesTheName()
        {
            var id = Upload("top", "a.txt", "abc");
            // RenameFile reports success as a bool and keeps the item's id unchanged.
            Assert.True(Api.RenameFile(Tokens, id, "b.txt"));
            Assert.Equal("b.txt", Api.GetItem(Tokens, id).FileName);
        }

        [Fact]
        public void DeleteFiles_RemovesThemForGood()
        {
            var ids = Api.UploadFileAngGetItemId(Tokens, new[] { Data("a.txt", "1"), Data("b.txt", "2"), Data("c.txt", "3") }, "top");
            Api.DeleteFiles(Tokens, new[] { ids[0], ids[2] });
            Assert.Equal(new[] { ids[1] }, Api.GetFolderContent(Tokens, "top", null).Select(x => x.Id));
            // After the first and third files are deleted only the second remains. GetItem on a
            // deleted id throws with "Item not found" rather than returning null.
            Assert.Contains("Item not found", Assert.ThrowsAny<Exception>(() => Api.GetItem(Tokens, ids[0])).Message);
        }

        [Fact]
        public void GetItemIdWithoutUserId_KeepsWhatFollowsItemId()
        {
            // Only the text after "itemid=" is kept, and the userid part before it is dropped.
            Assert.Equal("fo000009", Api.GetItemIdWithoutUserId("userid=us000001,itemid=fo000009"));
        }
    }
}
