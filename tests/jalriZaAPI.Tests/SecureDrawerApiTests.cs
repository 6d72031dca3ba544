/*
 * Drives SecureDrawerApi and SecureDrawerFileUtility against one shared local server that speaks
 * both the Utopia and the legacy protocols, so most tests run once per backend via the "utopia" or
 * "legacy" theory argument. StandInFixture starts the server from seed.json, redirects both base
 * URLs before any test in the collection runs, and disposes the server afterwards. Helpers log in
 * a seeded user, find a drawer by name, create a file record, export bytes into it and import them
 * back, following the CreateFile, Export, Import order a caller must use. Because the server and
 * its data are shared across tests, tests add uniquely named files and guests instead of expecting
 * empty state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using efcCore.Classes.Util.SecureDrawer;
using efcCore.Commands;
using efcCore.Data;
using jalriZa.API.APIUtils;
using jalriZa.API.SecureDrawer;
using jalriZa.API.Utopia.Controllers;
using jalriZa.API.Utopia.Enums;
using UtopiaServer;
using Xunit;

namespace jalriZaAPI.Tests
{
    /// <summary>
    /// Starts the stand-in (stubs/UtopiaServer) once with its seed.json and points the library at
    /// it: the Utopia base at SetBaseToLocal()'s address, the legacy base at the stand-in's port.
    /// </summary>
    public sealed class StandInFixture : IDisposable
    {
        public readonly UtopiaStandIn Server;

        public StandInFixture()
        {
            // The seed is read from seed.json beside the test assembly, so that file must be
            // copied to the build output.
            Server = new UtopiaStandIn(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.json")));
            Server.Start();
            // Utopia calls are sent to SetBaseToLocal's address and legacy calls to the server's
            // LegacyBaseUrl. Both must be set before the first API call in the collection.
            UtopiaBaseController.SetBaseToLocal();
            SecureDrawerApi.SDBaseUrl = Server.LegacyBaseUrl;
        }

        /// <summary>
        /// Stops the server once xUnit is done with the collection fixture.
        /// </summary>
        public void Dispose() => Server.Dispose();
    }

    /// <summary>
    /// The collection fixture makes xUnit build a single StandInFixture for every class tagged with
    /// this collection name and dispose it after the last of them runs.
    /// </summary>
    [CollectionDefinition("stand-in")]
    public class StandInCollection : ICollectionFixture<StandInFixture> { }

    [Collection("stand-in")]
    public class SecureDrawerApiTests
    {
        // Seeded: ann (Utopia account "Harbor Legal", admin role 1001), bob (Utopia roles 1002 in
        // Harbor Legal without write and 1003 in "Birch Design"), olga (legacy account 50, login 2001).
        static string Token(string backend) => backend == "utopia"
            ? SecureDrawerApi.GetAuthToken(SecureDrawerApi.GetAccounts("ann@harbor.test", "ann-pass", "").Single())
            : SecureDrawerApi.GetAuthToken(SecureDrawerApi.GetAccounts("olga@oldmill.test", "olga-pass", "").Single());

        // The drawer each backend's uploads go to.
        static string UploadDrawer(string backend) => backend == "utopia" ? "Invoices" : "Payroll";

        /// <summary>
        /// Single throws when the account has no drawer with that name, or more than one, so a
        /// missing seed entry fails loudly.
        /// </summary>
        static SdFolder Drawer(string token, string name) => SecureDrawerApi.GetDrawers(token).Single(d => d.name == name);

        /// <summary>
        /// The upload drawer is re-read through GetFolder so that the result includes its sdFiles
        /// list.
        /// </summary>
        static SdFolder UploadFolder(string token, string backend) => SecureDrawerApi.GetFolder(token, Drawer(token, UploadDrawer(backend)).id);

        /// <summary>
        /// Byte i is (i*7) mod 251, so the content is deterministic but not constant, and every
        /// value fits a byte. For example, byte 40 is 280 mod 251, which is 29.
        /// </summary>
        static byte[] Bytes(int length) => Enumerable.Range(0, length).Select(i => (byte)(i * 7 % 251)).ToArray();

        /// <summary>
        /// This creates only the file record in the backend's upload drawer, with the file password
        /// placed in passsword. No bytes are sent until Export.
        /// </summary>
        static SdFile Create(string token, string backend, string name, long size, string note = null, DateTime? expiration = null, string password = null) =>
            SecureDrawerApi.CreateFile(token, new SdFileUpload { folderID = Drawer(token, UploadDrawer(backend)).id, name = name, size = size, note = note, expiration = expiration, passsword = password });

        static SdFile Upload(string token, string backend, byte[] content, string password = null)
        {
            // A random hex name keeps repeated uploads into the shared drawer distinct.
            var file = Create(token, backend, Guid.NewGuid().ToString("N") + ".bin", content.Length, password: password);
            // Export must return true. An empty password is sent when none is given, and a fresh
            // Guid serves as the status id for this export.
            Assert.True(SecureDrawerFileUtility.Export(token, new MemoryStream(content), new AldenoFile { SizeInBytes = content.Length }, file.id, password ?? "", Guid.NewGuid().ToString()));
            return file;
        }

        static byte[] Import(string token, SdFile file, string password = null)
        {
            // A non-null PasswordHash goes along with any password; without a password both stay
            // null.
            var sdFile = new AldenoSecureDrawerFile { SecureDrawerID = file.id, SizeInBytes = file.size, Password = password, PasswordHash = password == null ? null : "hash" };
            // Import returns a readable stream of the stored content, which is copied in full and
            // disposed along with the copy.
            using (var stream = SecureDrawerFileUtility.Import(Guid.NewGuid().ToString(), token, sdFile))
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }

        [Fact]
        public void GetAccounts_OneUtopiaAccount_GivesItsRoleAndUser()
        {
            // A user with one Utopia account yields one login. It carries the role id as accountID
            // and the user id as loginID, which is why 1001 differs from the account id 10 found
            // in the token.
            var login = SecureDrawerApi.GetAccounts("ann@harbor.test", "ann-pass", "").Single();

            Assert.Equal(new object[] { 1001, 100, "Harbor Legal", true, "6f1c1d2e-0a10-4c5b-9a10-000000000010" },
                new object[] { login.accountID, login.loginID, login.organization, login.isAdmin, login.mappingIdentifier });
        }

        [Fact]
        public void GetAccounts_SeveralUtopiaAccounts_GivesOneLoginEach()
        {
            var logins = SecureDrawerApi.GetAccounts("bob@birch.test", "bob-pass", "");

            // There is one login per role, in seed order, each with isAdmin taken from its role.
            // The role without write in the first workspace is not admin.
            Assert.Equal(new[] { "1002 Harbor Legal False", "1003 Birch Design True" }, logins.Select(l => $"{l.accountID} {l.organization} {l.isAdmin}"));
        }

        [Fact]
        public void GetAccounts_UserUnknownToUtopia_FallsBackToLegacyLogins()
        {
            // A user that Utopia does not know falls back to the legacy accounts, whose ids are
            // the legacy account and login numbers.
            var login = SecureDrawerApi.GetAccounts("olga@oldmill.test", "olga-pass", "").Single();

            Assert.Equal(new object[] { 50, 2001, "Old Mill Accounting" }, new object[] { login.accountID, login.loginID, login.organization });
        }

        [Fact]
        public void GetAccounts_WrongPassword_IsAFaultWithTheServersError()
        {
            // A rejected password surfaces as FaultException<AldenoServerError>, and its Message
            // carries the server's error code unchanged.
            var fault = Assert.Throws<FaultException<AldenoServerError>>(() => SecureDrawerApi.GetAccounts("ann@harbor.test", "wrong", ""));

            Assert.Equal("invalid_grant", fault.Message);
        }

        [Fact]
        public void GetLegacySDAccounts_GivesTheLegacyLogins()
        {
            var login = SecureDrawerApi.GetLegacySDAccounts("olga@oldmill.test", "olga-pass").Single();

            // The password used to fetch the legacy logins is kept on each returned login.
            Assert.Equal(new object[] { 50, 2001, true, "olga-pass" }, new object[] { login.accountID, login.loginID, login.isAdmin, login.password });
            // Non-ASCII organization names must arrive correctly decoded.
            Assert.Equal("Mühle Bäckerei", SecureDrawerApi.GetLegacySDAccounts("jorg@muehle.test", "jorg-pass").Single().organization);
        }

        [Fact]
        public void GetAuthToken_UtopiaLogin_GivesAccessRefreshAccountAndUser()
        {
            // A Utopia token has four parts: a Guid access token, a refresh token, then account id
            // 10 and user id 100.
            var parts = Token("utopia").Split(':');

            Assert.True(Guid.TryParse(parts[0], out _));
            Assert.Equal(new[] { "10", "100" }, parts.Skip(2));
        }

        [Fact]
        public void GetAuthToken_LoginUtopiaRefuses_FallsBackToALegacyToken()
        {
            // This login is built by hand from the legacy account and login ids. Utopia refuses
            // it, so GetAuthToken returns a two-part legacy token that begins with the loginID.
            var login = new SdAccountLogin { accountID = 50, login = "olga@oldmill.test", password = "olga-pass", loginID = 2001 };

            var token = SecureDrawerApi.GetAuthToken(login);

            Assert.True(AuthTokenUtils.IsLegacyAuthToken(token));
            Assert.StartsWith("2001:", token);
        }

        [Fact]
        public void GetAuthToken_AccountIdZero_BuildsTheTokenOfTheAccountTheMappingNames()
        {
            // With accountID 0 the account is chosen through mappingIdentifier. This identifier
            // names account 11, and this user's id there is 101.
            var login = new SdAccountLogin { accountID = 0, login = "bob@birch.test", password = "bob-pass", mappingIdentifier = "6f1c1d2e-0a10-4c5b-9a10-000000000011" };

            var parts = SecureDrawerApi.GetAuthToken(login).Split(':');

            Assert.Equal(new[] { "11", "101" }, parts.Skip(2));
        }

        [Theory]
        [InlineData("ann@harbor.test", "ann-pass", true)]
        [InlineData("bob@birch.test", "bob-pass", false)]
        public void GetAccountPermissions_Utopia_GivesTheRolesRightsOnItsWorkspace(string user, string password, bool rights)
        {
            // Each token comes from the login for the shared workspace, so both users are checked
            // against the same workspace.
            var token = SecureDrawerApi.GetAuthToken(SecureDrawerApi.GetAccounts(user, password, "").First(l => l.organization == "Harbor Legal"));

            var permission = SecureDrawerApi.GetAccountPermissions(token);

            // Write and delete both follow the role: the admin gets both, and the role without
            // write gets neither.
            Assert.Equal(new[] { rights, rights }, new[] { permission.write, permission.delete });
            // folderID is the workspace node, two levels above a drawer in the chain drawer,
            // cabinet, workspace.
            Assert.Equal(Drawer(token, "Contracts").parent.parent.id, permission.folderID);
        }

        [Fact]
        public void GetAccountPermissions_Legacy_GrantsEverything()
        {
            var permission = SecureDrawerApi.GetAccountPermissions(Token("legacy"));

            // A legacy token gets every right set to true.
            Assert.Equal(new[] { true, true, true }, new[] { permission.write, permission.delete, permission.notify });
        }

        [Theory]
        [InlineData("utopia", "Contracts", "Invoices", "Clients", "Harbor Legal")]
        [InlineData("legacy", "Payroll", "Tax Returns", null, null)]
        public void GetDrawers_GivesTheAccountsDrawersUnderTheirCabinets(string backend, string first, string second, string cabinet, string workspace)
        {
            // Utopia drawers sit in a cabinet inside a workspace. Legacy drawers have no parent,
            // so both parent names come back null.
            var drawers = SecureDrawerApi.GetDrawers(Token(backend));

            Assert.Contains(first, drawers.Select(d => d.name));
            Assert.Contains(second, drawers.Select(d => d.name));
            Assert.All(drawers, d => Assert.True(d.isDrawer));
            var parent = drawers.First(d => d.name == first).parent;
            Assert.Equal(new[] { cabinet, workspace }, new[] { parent?.name, parent?.parent?.name });
        }

        [Fact]
        public void GetDrawers_UtopiaAccountWithoutACabinet_CreatesOneUnderItsWorkspace()
        {
            // Seeded: cara, admin of the Utopia account "Cedar Clinic", whose workspace holds nothing.
            var token = SecureDrawerApi.GetAuthToken(SecureDrawerApi.GetAccounts("cara@cedar.test", "cara-pass", "").Single());

            // The first GetDrawers call returns no drawers, but it creates the cabinet node under
            // the empty workspace, which is checked below through NodeController.
            Assert.Empty(SecureDrawerApi.GetDrawers(token));

            // NodeController works with the bare access token, which is the first part of the
            // client token.
            var accessToken = AuthTokenUtils.GetAccessTokenFromClientToken(token);
            var children = NodeController.GetNodes(accessToken, NodeController.GetWorkspaces(accessToken).Single().Id);
            Assert.Equal("Cabinet SecureDrawer", $"{children.Single().SystemType} {children.Single().Name}");
        }

        [Theory]
        [InlineData("utopia", "Contracts", "2024")]
        [InlineData("legacy", "Tax Returns", "2023")]
        public void GetFolders_GivesTheSubfolders(string backend, string drawer, string subfolder)
        {
            var token = Token(backend);

            // Subfolders are listed by drawer id, and the expected names come from the seed.
            var folders = SecureDrawerApi.GetFolders(token, Drawer(token, drawer).id);

            Assert.Contains(subfolder, folders.Select(f => f.name));
        }

        [Theory]
        [InlineData("utopia")]
        [InlineData("legacy")]
        public void GetFolder_GivesTheFolderWithItsFiles(string backend)
        {
            var token = Token(backend);
            // The file record is created first, so the drawer read afterwards must list it even
            // though no bytes were uploaded.
            var file = Create(token, backend, "listed.txt", 3);

            var folder = UploadFolder(token, backend);

            Assert.Equal(UploadDrawer(backend), folder.name);
            Assert.Contains(file.id, folder.sdFiles.Select(f => f.id));
        }

        [Theory]
        [InlineData("utopia")]
        [InlineData("legacy")]
        public void GetFolderMappingIdentifier_MakesOneIdentifierAndKeepsIt(string backend)
        {
            var token = Token(backend);
            var id = Drawer(token, "utopia" == backend ? "Contracts" : "Payroll").id;

            // The first call assigns a Guid to the drawer. The second call must return that same
            // Guid, not a new one.
            var first = SecureDrawerApi.GetFolderMappingIdentifier(token, id);

            Assert.True(Guid.TryParse(first, out _));
            Assert.Equal(first, SecureDrawerApi.GetFolderMappingIdentifier(token, id));
        }

        [Theory]
        [InlineData("utopia")]
        [InlineData("legacy")]
        public void GetFolderByMappingIdentifier_FindsTheMappedFolder(string backend)
        {
            var token = Token(backend);
            var drawer = Drawer(token, UploadDrawer(backend));

            // Going from identifier back to folder must return the same drawer id and name.
            var folder = SecureDrawerApi.GetFolderByMappingIdentifier(token, SecureDrawerApi.GetFolderMappingIdentifier(token, drawer.id));

            Assert.Equal(new object[] { drawer.id, drawer.name }, new object[] { folder.id, folder.name });
        }

        [Theory]
        [InlineData("utopia")]
        [InlineData("legacy")]
        public void CreateFile_WithNote_GivesTheNewFileAndItsNote(string backend)
        {
            var token = Token(backend);

            var file = Create(token, backend, "minutes.txt", 42, note: "Signed copy follows");

            // 42L is needed because size is a long; a boxed int would not match it in the
            // object-array comparison.
            Assert.Equal(new object[] { "minutes.txt", 42L, "Signed copy follows" }, new object[] { file.name, file.size, file.note.TrimEnd() });
            Assert.Contains(file.id, UploadFolder(token, backend).sdFiles.Select(f => f.id));
        }

        [Fact]
        public void CreateFile_Utopia_WithExpiration_PostsADeleteTrigger()
        {
            var token = Token("utopia");
            // The expiration is two days ahead at 14:00 local time. TimeToTrigger must come out as
            // exactly two days, while CalculatedExpirationDate keeps the full date and time.
            var expiration = DateTime.Today.AddDays(2).AddHours(14);

            var file = Create(token, "utopia", "expiring.txt", 1, expiration: expiration);

            // The trigger is read from the file's Utopia node with the bare access token, then
            // cast to TimeTrigger to reach its time fields.
            var trigger = (jalriZa.API.Utopia.DataClasses.TimeTrigger)NodeTriggerController.Get(AuthTokenUtils.GetAccessTokenFromClientToken(token), file.id, TriggerTypeEnum.Time).Trigger;
            Assert.Equal(new object[] { TriggerActionEnum.Delete, expiration, TimeSpan.FromDays(2) },
                new object[] { trigger.ActionType, trigger.CalculatedExpirationDate, trigger.TimeToTrigger });
        }

        [Fact]
        public void CreateFile_Legacy_WithPassedExpiration_IsDeleted()
        {
            var token = Token("legacy");

            // An expiration one minute in the past makes the legacy side delete the file at once,
            // so the file never appears in the drawer.
            var file = Create(token, "legacy", "expired.txt", 1, expiration: DateTime.Now.AddMinutes(-1));

            Assert.DoesNotContain(file.id, UploadFolder(token, "legacy").sdFiles.Select(f => f.id));
        }

        /// <summary>Records the export percentage each time Export reads the next block.</summary>
        class WatchedStream : MemoryStream
        {
            /// <summary>
            /// Each entry is the export percentage as it stood when Export asked for the next
            /// block.
            /// </summary>
            public readonly List<int> Seen = new List<int>();
            readonly string id;
            public WatchedStream(byte[] content, string id) : base(content) { this.id = id; }
            public override int Read(byte[] buffer, int offset, int count)
            {
                // The percentage is sampled before the base read, so the entry reflects progress
                // reported for the blocks already sent.
                Seen.Add(SecureDrawerFileExportStatus.Percentage(id));
                return base.Read(buffer, offset, count);
            }
        }

        /// <summary>
        /// The expected sequences differ by backend and length. The legacy sequence of 600000 bytes
        /// ends with a final reading of 100.
        /// </summary>
        [Theory]
        [InlineData("utopia", 100000, new[] { 100, 40, 81 })]
        [InlineData("legacy", 600000, new[] { 100, 43, 87, 100 })]
        public void Export_SendsTheFileAndReportsProgress(string backend, int length, int[] seen)
        {
            var token = Token(backend);
            var file = Create(token, backend, "report.bin", length);
            var id = Guid.NewGuid().ToString();
            var stream = new WatchedStream(Bytes(length), id);

            // Export gets an empty password and a fresh status id, and returns true once the
            // upload completes.
            Assert.True(SecureDrawerFileUtility.Export(token, stream, new AldenoFile { SizeInBytes = length }, file.id, "", id));

            Assert.Equal(seen, stream.Seen);
            // The drawer then reports the file at the full length that was sent.
            Assert.Equal(length, UploadFolder(token, backend).sdFiles.Single(f => f.id == file.id).size);
        }

        /// <summary>Gives at most 1000 bytes a read, as network streams do.</summary>
        class TrickleStream : MemoryStream
        {
            public TrickleStream(byte[] content) : base(content) { }
            /// <summary>
            /// Capping count at 1000 makes a Read return fewer bytes than requested. Export must
            /// keep reading until it has filled a block instead of trusting a single Read.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count) => base.Read(buffer, offset, Math.Min(count, 1000));
        }

        [Fact]
        public void Export_Utopia_StreamGivingShortReads_SendsEveryByte()
        {
            var token = Token("utopia");
            var content = Bytes(100000);
            var file = Create(token, "utopia", "trickle.bin", content.Length);

            Assert.True(SecureDrawerFileUtility.Export(token, new TrickleStream(content), new AldenoFile { SizeInBytes = content.Length }, file.id, "", Guid.NewGuid().ToString()));

            // Reading the file back shows that short reads made Export neither skip nor pad any
            // bytes.
            Assert.Equal(content, Import(token, file));
        }

        [Fact]
        public void Export_Legacy_Cancelled_StopsAndDropsTheFile()
        {
            var token = Token("legacy");
            var file = Create(token, "legacy", "cancelled.bin", 1000);
            var id = Guid.NewGuid().ToString();
            // The status id is cancelled before Export starts, so Export returns false and the
            // file record created above is dropped.
            SecureDrawerFileExportStatus.CancelFile(id);

            Assert.False(SecureDrawerFileUtility.Export(token, new MemoryStream(Bytes(1000)), new AldenoFile { SizeInBytes = 1000 }, file.id, "", id));

            Assert.DoesNotContain(file.id, UploadFolder(token, "legacy").sdFiles.Select(f => f.id));
        }

        [Theory]
        [InlineData("utopia")]
        [InlineData("legacy")]
        public void Import_GivesBackTheExportedBytes(string backend)
        {
            var token = Token(backend);
            var content = Bytes(70000);

            // A full export-then-import round trip must give back identical bytes.
            Assert.Equal(content, Import(token, Upload(token, backend, content)));
        }

        [Theory]
        [InlineData("utopia")]
        [InlineData("legacy")]
        public void Import_PasswordProtected_DecryptsWhatTheServerEncrypted(string backend)
        {
            var token = Token(backend);
            var content = Bytes(5000);
            var file = Upload(token, backend, content, "s3cret");

            // Without the password the import returns the encrypted bytes, which differ from the
            // original. With the password the bytes are decrypted back to the content.
            Assert.NotEqual(content, Import(token, file));
            Assert.Equal(content, Import(token, file, "s3cret"));
        }

        [Theory]
        [InlineData("utopia")]
        [InlineData("legacy")]
        public void Download_OpenSizeStreamClose_GiveTheStoredBytes(string backend)
        {
            var token = Token(backend);
            var content = Bytes(1234);
            var file = Upload(token, backend, content);

            // A download runs in three steps: open returns a handle, size and stream use that
            // handle, and close must succeed afterwards.
            var download = SecureDrawerApi.DownloadFileOpen(token, file.id);
            var size = SecureDrawerApi.GetDownloadFileSize(token, download);
            byte[] bytes;
            using (var response = SecureDrawerApi.StartDownloadSDFileStream(token, download))
            using (var copy = new MemoryStream())
            {
                // The response stream is read to the end before the response is disposed.
                response.GetResponseStream().CopyTo(copy);
                bytes = copy.ToArray();
            }

            Assert.Equal(1234L, size);
            Assert.Equal(content, bytes);
            Assert.True(SecureDrawerApi.DownloadFileClose(token, download));
        }

        [Fact]
        public void UploadFileCancel_DropsTheFileNotYetSent()
        {
            var token = Token("legacy");
            var file = Create(token, "legacy", "never-sent.bin", 10);

            // The first cancel of a file that was never sent succeeds. The second finds nothing
            // left to cancel and returns false.
            Assert.True(SecureDrawerApi.UploadFileCancel(token, file.id));
            Assert.False(SecureDrawerApi.UploadFileCancel(token, file.id));
        }

        [Fact]
        public void UploadFileCancel_UtopiaToken_GoesToTheUtopiaSide()
        {
            var token = Token("utopia");
            var file = Create(token, "utopia", "never-sent.bin", 10);

            // A Utopia token routes the cancel to the Utopia side, which also reports success.
            Assert.True(SecureDrawerApi.UploadFileCancel(token, file.id));
        }

        [Theory]
        [InlineData("utopia", 1001, "ann@harbor.test", "Ann Harper")]
        [InlineData("legacy", 2001, "olga@oldmill.test", "Olga Mill")]
        public void GetAdmin_GivesTheAdminAndItsDrawerPermissions(string backend, int loginId, string login, string fullName)
        {
            var token = Token(backend);

            var admin = SecureDrawerApi.GetAdmin(token, loginId);

            Assert.Equal(new object[] { loginId, login, fullName, true, true }, new object[] { admin.sdAdminInfo.loginID, admin.sdAdminInfo.login, admin.sdAdminInfo.fullName, admin.sdAdminInfo.permissionAllDrawers, admin.sdAdminInfo.permissionAllGuestUsers });
            // The admin's folder permissions must cover exactly the account's drawers. Both sides
            // are compared as sorted id lists, so order does not matter.
            Assert.Equal(SecureDrawerApi.GetDrawers(token).Select(d => d.id).OrderBy(i => i), admin.sdFolderPermissions.Select(p => p.folderID).OrderBy(i => i));
        }

        [Theory]
        [InlineData("utopia", 1004)]
        [InlineData("legacy", 2002)]
        public void GetGuestUser_GivesTheGuest(string backend, int loginId)
        {
            // Guests are looked up by login id, and the same seeded guest exists on both backends
            // under different ids.
            var guest = SecureDrawerApi.GetGuestUser(Token(backend), loginId);

            Assert.Equal(new object[] { loginId, "gail@client.test", "Gail Guest" }, new object[] { guest.loginID, guest.sdGuestUserInfo.login, guest.sdGuestUserInfo.fullName });
        }

        [Theory]
        [InlineData("utopia", 1004)]
        [InlineData("legacy", 2002)]
        public void GetGuestUsers_ListsTheAccountsGuests(string backend, int loginId)
        {
            Assert.Contains(loginId, SecureDrawerApi.GetGuestUsers(Token(backend)).Select(g => g.loginID));
        }

        [Theory]
        [InlineData("utopia", 1101, "Reviewers")]
        [InlineData("legacy", 2101, "Bookkeepers")]
        public void GetAdminGroups_ListsTheAccountsGroups(string backend, int id, string name)
        {
            // Each account is seeded with exactly one admin group.
            var group = SecureDrawerApi.GetAdminGroups(Token(backend)).Single();

            Assert.Equal(new object[] { id, name }, new object[] { group.id, group.name });
        }

        [Theory]
        [InlineData("utopia")]
        [InlineData("legacy")]
        public void CreateGuestUser_WithDrawer_SharesANewDrawerNamedAfterTheGuest(string backend)
        {
            var token = Token(backend);
            var login = $"drawer-guest-{backend}@client.test";

            // addDrawer creates a drawer named after the guest's login and shares it with the
            // guest, with write granted and delete refused as requested.
            var guest = SecureDrawerApi.CreateGuestUser(token, new SdNewGuestUser { login = login, fullName = "Dana Drawer", addDrawer = true, write = true, delete = false });

            var drawer = Drawer(token, login);
            Assert.Equal(new object[] { login, drawer.id }, new object[] { guest.sdGuestUserInfo.login, guest.sdFolderPermissions.Single().folderID });
            // Reading the guest back must show the same single share with the same rights that
            // creation returned.
            var share = SecureDrawerApi.GetGuestUser(token, guest.loginID).sdFolderPermissions.Single();
            Assert.Equal(new object[] { drawer.id, true, false }, new object[] { share.folderID, share.write, share.delete });
        }

        [Theory]
        [InlineData("utopia")]
        [InlineData("legacy")]
        public void CreateGuestUser_WithoutDrawer_AddsAGuestWithNoFolders(string backend)
        {
            var token = Token(backend);
            var login = $"plain-guest-{backend}@client.test";

            // Without addDrawer no drawer is made.
            var guest = SecureDrawerApi.CreateGuestUser(token, new SdNewGuestUser { login = login, fullName = "Pat Plain" });

            // The guest has no folder permissions, yet still appears in the account's guest list.
            Assert.Empty(guest.sdFolderPermissions);
            Assert.Contains(login, SecureDrawerApi.GetGuestUsers(token).Select(g => g.sdGuestUserInfo.login));
        }

        [Theory]
        [InlineData("utopia")]
        [InlineData("legacy")]
        public void ServerError_ReachesTheCallerAsAFaultWithTheServersMessage(string backend)
        {
            // Folder 999999 does not exist on either backend. The server's not-found text reaches
            // the caller unchanged as the fault message.
            var fault = Assert.Throws<FaultException<AldenoServerError>>(() => SecureDrawerApi.GetFolder(Token(backend), 999999));

            Assert.Equal("Not Found: Node 999999 was not found.", fault.Message);
        }

        [Fact]
        public void AuthenticationGet_WithPassword_GivesATokenForTheUsersAccount()
        {
            // A direct Utopia password login gives user id 100 and an access token.
            var login = AuthenticationController.Get("ann@harbor.test", "ann-pass");

            Assert.Equal(100, login.UserID);
            // The token-only overload then reads back the account that the access token belongs
            // to.
            Assert.Equal("Harbor Legal", AuthenticationController.Get(login.AccessToken.ToString()).AuthAccount.AccountName);
        }
    }
}
