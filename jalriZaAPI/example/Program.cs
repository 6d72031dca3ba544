// Example: uses the jalriZaAPI library the way the back end does, against the stand-in server
// (stubs/UtopiaServer). Usage: jalriZaAPI.Example.exe [legacy-base-url] [user password] [file]
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using efcCore.Classes.Util.SecureDrawer;
using efcCore.Data;
using jalriZa.API.APIUtils;
using jalriZa.API.SecureDrawer;
using jalriZa.API.Utopia.Controllers;

namespace jalriZaAPI.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Arguments are positional, and the legacy base URL is the only one that can be given
            // alone.
            var legacyBase = args.Length > 0 ? args[0] : "http://localhost:54298/";
            // The user and password are taken only when there are at least three arguments; with
            // two, the second argument is ignored and the defaults stay.
            var user = args.Length > 2 ? args[1] : "ann@harbor.test";
            var password = args.Length > 2 ? args[2] : "ann-pass";
            var path = args.Length > 3 ? args[3] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.txt");

            UtopiaBaseController.SetBaseToLocal();
            SecureDrawerApi.SDBaseUrl = legacyBase;
            Console.WriteLine($"Utopia API at {UtopiaBaseController.BaseUrl}, legacy API at {SecureDrawerApi.SDBaseUrl}");
            try
            {
                var accounts = SecureDrawerApi.GetAccounts(user, password, "");
                foreach (var account in accounts)
                    Console.WriteLine($"Account: {account.organization} (accountID {account.accountID}, loginID {account.loginID}, admin {account.isAdmin}, mapping {account.mappingIdentifier})");

                // The token comes from the first account; First throws InvalidOperationException
                // when GetAccounts returns none.
                var token = SecureDrawerApi.GetAuthToken(accounts.First());
                Console.WriteLine($"Token ({(AuthTokenUtils.IsLegacyAuthToken(token) ? "legacy" : "Utopia")}): {token}");

                var drawers = SecureDrawerApi.GetDrawers(token);
                // A drawer with no file list counts as 0 files, and one without a parent leaves
                // out the "in" part.
                foreach (var drawer in drawers)
                    Console.WriteLine($"Drawer: {drawer.name} (id {drawer.id}, {drawer.sdFiles?.Count ?? 0} files{(drawer.parent == null ? "" : ", in " + drawer.parent.name)})");

                var bytes = File.ReadAllBytes(path);
                // The file record goes into the first drawer listed, with its size taken from the
                // bytes read above.
                var file = SecureDrawerApi.CreateFile(token, new SdFileUpload { folderID = drawers.First().id, name = Path.GetFileName(path), size = bytes.Length, note = "Sent by the example" });
                Console.WriteLine($"Created file {file.name} (id {file.id}, {file.size} bytes) with note: {file.note.Trim()}");

                // The export's progress and error are looked up by this GUID, so the same value
                // goes to Export and to both status calls.
                var exportId = Guid.NewGuid().ToString();
                using (var stream = File.OpenRead(path))
                {
                    var sent = SecureDrawerFileUtility.Export(token, stream, new AldenoFile { SizeInBytes = bytes.Length }, file.id, "", exportId);
                    Console.WriteLine($"Export of {path}: {(sent ? "done" : "failed: " + SecureDrawerFileExportStatus.Error(exportId))}, {SecureDrawerFileExportStatus.Percentage(exportId)}%");
                }

                var importId = Guid.NewGuid().ToString();
                // The file is addressed by the id that CreateFile returned, and the import status
                // is keyed by importId in the same way as the export's.
                using (var imported = SecureDrawerFileUtility.Import(importId, token, new AldenoSecureDrawerFile { SecureDrawerID = file.id, SizeInBytes = bytes.Length }))
                {
                    // A null stream means the import failed. This Exception is not a
                    // FaultException, so it escapes the catch below.
                    if (imported == null) throw new Exception("Import failed: " + SecureDrawerFileImportStatus.Error(importId));
                    // The buffer is sized from the stream's Length and then filled by a single
                    // Read call.
                    var back = new byte[imported.Length];
                    imported.Read(back, 0, back.Length);
                    Console.WriteLine($"Import: {back.Length} bytes, {(back.SequenceEqual(bytes) ? "the same as" : "DIFFERENT from")} the local file");
                }

                foreach (var guest in SecureDrawerApi.GetGuestUsers(token))
                    Console.WriteLine($"Guest: {guest.sdGuestUserInfo.login} ({guest.sdGuestUserInfo.fullName}, loginID {guest.loginID}, {guest.sdFolderPermissions.Count} folders)");
                return 0;
            }
            catch (FaultException e)
            {
                Console.WriteLine("Server fault: " + e.Message);
                return 1;
            }
        }
    }
}
