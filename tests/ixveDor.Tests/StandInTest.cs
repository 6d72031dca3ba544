/*
 * Reseeds the local ShareFile service and signs in before every test, since xUnit constructs a
 * test class anew for each test. It also offers helpers that wrap text as upload data, upload one
 * file to a folder, and download a file back as text, all using the same Tokens.
 */
using System.IO;
using System.Text;
using ixveDor.Api;
using ixveDor.Classes;
using ShareFileStandIn;

namespace ixveDor.Tests
{
    /// <summary>Seeds the ShareFile stand-in afresh for each test and signs Ann in.</summary>
    public abstract class StandInTest
    {
        protected readonly ShareFileApi Api = new ShareFileApi();
        protected readonly AccessTokensModel Tokens;

        protected StandInTest()
        {
            // Each seed entry gives a subdomain, a login and a password. Three accounts exist
            // across two subdomains, and only the first is signed in.
            Service.Seed(new[] { "sampledev ann@example.com pw-ann", "sampledev bob@example.com pw-bob", "otherco cy@example.com pw-cy" });
            Tokens = Login("ann@example.com", "pw-ann", "sampledev");
        }

        protected AccessTokensModel Login(string user, string password, string subdomain)
        {
            return Api.Authenticate(new ShFileLoginModel { Username = user, Password = password, Subdomain = subdomain });
        }

        protected static ShareFileDataModel Data(string name, string text)
        {
            return new ShareFileDataModel { FileName = name, FileData = new MemoryStream(Encoding.UTF8.GetBytes(text)) };
        }

        protected string Upload(string folderId, string name, string text)
        {
            // One file goes up per call, so the first returned id is this upload's id.
            return Api.UploadFileAngGetItemId(Tokens, new[] { Data(name, text) }, folderId)[0];
        }

        protected string Read(string fileId)
        {
            var output = new MemoryStream();
            // A null progress callback is passed, so reading reports no progress.
            Api.GetFile(Tokens, fileId, output, null);
            return Encoding.UTF8.GetString(output.ToArray());
        }
    }
}
