// Example of part 002: runs ShareFileApi against the in-process ShareFile stand-in (stubs/ShareFile.Api),
// whose accounts come from accounts.txt beside the program.
// Usage: mono ixveDor.Example.exe [user-name password]
using System;
using System.IO;
using System.Linq;
using System.Text;
using ixveDor.Api;
using ixveDor.Classes;
using ixveDor.Utils;
using ShareFileStandIn;

class Program
{
    static int Main(string[] args)
    {
        // Seeding comes first, because Authenticate below signs in against these accounts.
        Service.Seed(File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "accounts.txt")));
        var api = new ShareFileApi();
        var login = new ShFileLoginModel { Subdomain = "sampledev", Username = "test.user@example.com", Password = "secret1" };
        // Exactly two arguments replace the default user name and password; any other count keeps
        // both defaults.
        if (args.Length == 2) { login.Username = args[0]; login.Password = args[1]; }
        AccessTokensModel tokens;
        // Only InvalidPasswordException is caught, giving exit code 1; any other failure escapes
        // Main.
        try { tokens = api.Authenticate(login); }
        catch (InvalidPasswordException e) { Console.WriteLine(e.Message); return 1; }
        Console.WriteLine("Signed in as {0} at {1}; token valid until {2:u}", login.Username, tokens.Subdomain, tokens.TokenExpiration);

        var folderId = api.CreateFolder(tokens, "Reports", "top");
        Console.WriteLine("Created folder Reports in My Files: {0}", folderId);

        var text = String.Join("\n", Enumerable.Range(1, 1000).Select(i => "line " + i));
        var data = new ShareFileDataModel { FileName = "report.txt", FileData = new MemoryStream(Encoding.UTF8.GetBytes(text)) };
        var link = api.ShareFileWithLink(tokens, 5, false, false, 7, new[] { data }, folderId);
        // MemoryStream.Length reports the 8892 bytes whatever position the upload left the stream
        // at.
        Console.WriteLine("Uploaded report.txt ({0} bytes) and shared it by link: {1}", data.FileData.Length, link);

        Console.WriteLine("Content of Reports:");
        var content = api.GetFolderContent(tokens, folderId, null);
        foreach (var item in content)
            Console.WriteLine("  {0}  {1}  {2} bytes  folder: {3}", item.Id, item.FileName, item.SizeInBytes, item.IsFolder);

        // First throws InvalidOperationException if the listing has no report.txt.
        var fileId = content.First(x => x.FileName == "report.txt").Id;
        var output = new MemoryStream();
        // The status entry is keyed by fileId. It is started before GetFile and finished after it,
        // so every progress callback falls between the two.
        ShareFileImportStatus.SetStarted(fileId, false);
        api.GetFile(tokens, fileId, output, status =>
        {
            ShareFileImportStatus.UpdateStatus(fileId, status);
            Console.WriteLine("  download {0}/{1} bytes, status {2}%", status.TotalTransferredBytes, status.TotalBytes, ShareFileImportStatus.GetStatus(fileId));
        });
        ShareFileImportStatus.SetFinished(fileId);
        // This is true only when the downloaded bytes decode to exactly the text that was
        // uploaded.
        Console.WriteLine("Downloaded {0} bytes; same as uploaded: {1}", output.Length, Encoding.UTF8.GetString(output.ToArray()) == text);
        return 0;
    }
}
