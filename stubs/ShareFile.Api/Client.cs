// Stand-in for the ShareFile .NET SDK client, written for this project (not the vendor's code):
// only the members part 002 calls. Each query runs against the in-process service stand-in
// (Service.cs) as the user whose access token the client carries.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ShareFile.Api.Client.FileSystem;
using ShareFile.Api.Client.Requests;
using ShareFile.Api.Client.Requests.Filters;
using ShareFile.Api.Client.Security.Authentication.OAuth2;
using ShareFile.Api.Client.Transfers;
using ShareFile.Api.Client.Transfers.Downloaders;
using ShareFile.Api.Client.Transfers.Uploaders;
using ShareFile.Api.Models;
using ShareFileStandIn;
using S = ShareFileStandIn.Service;

namespace ShareFile.Api.Client
{
    public class ShareFileClient
    {
        internal OAuthToken Token;

        public ShareFileClient(string baseUri)
        {
            BaseUri = new Uri(baseUri);
            Items = new ItemsEntity(this);
            Shares = new SharesEntity(this);
            Users = new UsersEntity(this);
            FavoriteFolders = new FavoriteFoldersEntity(this);
        }

        public Uri BaseUri { get; set; }
        public ItemsEntity Items { get; private set; }
        public SharesEntity Shares { get; private set; }
        public UsersEntity Users { get; private set; }
        public FavoriteFoldersEntity FavoriteFolders { get; private set; }

        internal User User { get { return S.UserOf(Token == null ? null : Token.AccessToken); } }

        public void AddOAuthCredentials(OAuthToken token) { Token = token; }

        public FileDownloader GetFileDownloader(Item item) { return new FileDownloader(this, item); }

        public FileUploader GetFileUploader(UploadSpecificationRequest request, PlatformFileStream file)
        {
            return new FileUploader(this, request, file);
        }

        internal Query<T> Run<T>(Func<User, Query<T>, T> run) { return new Query<T>(this, q => run(User, q)); }
    }

    public class ItemsEntity
    {
        readonly ShareFileClient c;
        internal ItemsEntity(ShareFileClient client) { c = client; }

        static bool Expanded<T>(Query<T> q) { return q.Expands.Contains("Children"); }

        /// <summary>The user's home folder.</summary>
        public Query<Item> Get() { return c.Run<Item>((u, q) => S.ToItem(S.Find(u, "home"), Expanded(q))); }

        public Query<Item> Get(Uri url) { return c.Run<Item>((u, q) => S.ToItem(S.Find(u, S.IdOf(url)), Expanded(q))); }

        /// <summary>All versions of a stream, the current one first.</summary>
        public Query<ODataFeed<Item>> Stream(Uri url)
        {
            return c.Run<ODataFeed<Item>>((u, q) => new ODataFeed<Item>
            {
                Feed = S.Versions(S.Find(u, S.IdOf(url)).StreamId).Select(v => S.ToItem(v, false)).ToList()
            });
        }

        public Query<ODataFeed<Item>> GetChildren(Uri url)
        {
            return c.Run<ODataFeed<Item>>((u, q) => new ODataFeed<Item>
            {
                Feed = S.Children(S.Find(u, S.IdOf(url))).Select(n => S.ToItem(n, false))
                    .Where(i => q.Filters.All(f => f.Matches(i))).ToList()
            });
        }

        public Query<ODataFeed<Item>> GetBreadcrumbs(Uri url)
        {
            return c.Run<ODataFeed<Item>>((u, q) => new ODataFeed<Item> { Feed = S.Breadcrumbs(S.Find(u, S.IdOf(url))) });
        }

        public Query<Folder> CreateFolder(Uri parentUrl, Folder folder, bool overwrite)
        {
            return c.Run<Folder>((u, q) => (Folder)S.ToItem(S.CreateFolder(S.Find(u, S.IdOf(parentUrl)), folder.Name), false));
        }

        public Query<Item> Copy(Uri url, string targetId, bool overwrite)
        {
            return c.Run<Item>((u, q) => S.ToItem(S.Copy(S.Find(u, S.IdOf(url)), S.Find(u, targetId), overwrite), false));
        }

        /// <summary>Stores the item's new name; the other arguments are taken and not used.</summary>
        public Query<Item> Update(Uri url, Item item, string batchId, long batchSize, bool forceSync, bool scheduleAsync,
            bool resolveNameConflict, bool notify)
        {
            return c.Run<Item>((u, q) =>
            {
                var n = S.Find(u, S.IdOf(url));
                S.Rename(n, item.FileName ?? item.Name);
                return S.ToItem(n, false);
            });
        }

        public Query<object> BulkDeletePermanently(IEnumerable<string> ids)
        {
            return c.Run<object>((u, q) =>
            {
                foreach (var n in ids.Select(id => S.Find(u, id)).ToList()) S.Delete(n);
                return null;
            });
        }

        public Query<AdvancedSearchResults> AdvancedSearch(SearchQuery search)
        {
            return c.Run<AdvancedSearchResults>((u, q) => new AdvancedSearchResults
            {
                Results = S.Search(u, search.Query.SearchQuery, search.Paging == null ? 0 : search.Paging.Count)
            });
        }
    }

    public class SharesEntity
    {
        readonly ShareFileClient c;
        internal SharesEntity(ShareFileClient client) { c = client; }

        /// <summary>Stores the share and returns it with its link in Uri.</summary>
        public Query<Share> Create(Share share, bool notify) { return c.Run<Share>((u, q) => S.AddShare(u, share)); }

        /// <summary>Shares the items and records the mail in Service.Mails.</summary>
        public Query<Share> CreateSend(ShareSendParams parameters) { return c.Run<Share>((u, q) => S.Send(u, parameters)); }
    }

    public class UsersEntity
    {
        readonly ShareFileClient c;
        internal UsersEntity(ShareFileClient client) { c = client; }

        /// <summary>A null id names the signed-in user.</summary>
        public Uri GetEntityUriFromId(string id) { return new Uri(c.BaseUri, "Users(" + id + ")"); }
    }

    public class FavoriteFoldersEntity
    {
        readonly ShareFileClient c;
        internal FavoriteFoldersEntity(ShareFileClient client) { c = client; }

        public Query<ODataFeed<FavoriteFolder>> GetByUser(Uri userUrl)
        {
            return c.Run<ODataFeed<FavoriteFolder>>((u, q) => new ODataFeed<FavoriteFolder>
            {
                Feed = S.Favorites(S.UserById(u, S.IdOf(userUrl)))
            });
        }
    }
}

namespace ShareFile.Api.Client.Requests
{
    public class Query<T>
    {
        readonly ShareFileClient client;
        readonly Func<Query<T>, T> run;
        string entity, action;
        internal readonly List<string> Expands = new List<string>();
        internal readonly List<StartsWithFilter> Filters = new List<StartsWithFilter>();

        /// <summary>A hand-built request: name it with From, Action, HttpMethod and Body.</summary>
        public Query(ShareFileClient client) { this.client = client; }

        internal Query(ShareFileClient client, Func<Query<T>, T> run) { this.client = client; this.run = run; }

        public object Body { get; set; }
        public string HttpMethod { get; set; }

        public Query<T> From(string entityName) { entity = entityName; return this; }
        public Query<T> Action(string actionName) { action = actionName; return this; }
        public Query<T> Expand(string property) { Expands.Add(property); return this; }
        public Query<T> Filter(StartsWithFilter filter) { Filters.Add(filter); return this; }

        public T Execute()
        {
            return run != null ? run(this) : (T)S.Execute(client.User, entity, action, HttpMethod, Body);
        }
    }
}

namespace ShareFile.Api.Client.Requests.Filters
{
    public class StartsWithFilter
    {
        readonly string property, value;
        readonly bool isEqual;

        /// <summary>Keeps items whose property starts with value (isEqual true) or does not (false).</summary>
        public StartsWithFilter(string propertyName, string value, bool isEqual)
        {
            property = propertyName; this.value = value; this.isEqual = isEqual;
        }

        internal bool Matches(object item)
        {
            // The filter is applied here, by reflection, to items that have already been listed.
            // The SDK instead sends it to the server in the OData $filter of the request.
            var v = item.GetType().GetProperty(property).GetValue(item) as string;
            return (v != null && v.StartsWith(value, StringComparison.Ordinal)) == isEqual;
        }
    }
}

namespace ShareFile.Api.Client.Exceptions
{
    /// <summary>The token service refused the grant.</summary>
    public class OAuthErrorException : Exception
    {
        public OAuthErrorException(string message) : base(message) { }
    }
}

namespace ShareFile.Api.Client.Security.Authentication.OAuth2
{
    public class OAuthToken
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public string Subdomain { get; set; }
        public string ApiControlPlane { get; set; }
        public string ApplicationControlPlane { get; set; }
        public long ExpiresIn { get; set; }

        /// <summary>The API address of the token's account.</summary>
        public Uri GetUri() { return new Uri("https://" + Subdomain + "." + ApiControlPlane + "/sf/v3/"); }
    }

    public class OAuthService
    {
        readonly ShareFileClient client;

        /// <summary>The client id and secret are taken and not checked.</summary>
        public OAuthService(ShareFileClient client, string clientId, string clientSecret) { this.client = client; }

        public Query<OAuthToken> GetPasswordGrantRequestQuery(string username, string password, string subdomain, string applicationControlPlane)
        {
            // No token request leaves the process: Service.Grant issues the token, whereas the SDK
            // posts the password grant to the account's OAuth token endpoint.
            return new Query<OAuthToken>(client, q => S.Grant(username, password, subdomain, applicationControlPlane));
        }

        public Query<OAuthToken> GetRefreshOAuthTokenQuery(OAuthToken token)
        {
            return new Query<OAuthToken>(client, q => S.Refresh(token.RefreshToken, token.ApplicationControlPlane));
        }
    }
}

namespace ShareFile.Api.Client.FileSystem
{
    public class PlatformFileStream
    {
        internal readonly Stream Stream;
        internal readonly long Length;
        internal readonly string Name;

        /// <summary>The last argument is taken and not used.</summary>
        public PlatformFileStream(Stream stream, long length, string name, object options)
        {
            Stream = stream; Length = length; Name = name;
        }
    }
}

namespace ShareFile.Api.Client.Transfers
{
    public class TransferProgress
    {
        public long TotalBytes { get; set; }
        public long BytesTransferred { get; set; }
    }

    public class TransferEventArgs : EventArgs
    {
        public TransferProgress Progress { get; set; }
    }

    /// <summary>The uploaded items, one per file.</summary>
    public class UploadResponse : List<Item> { }
}

namespace ShareFile.Api.Client.Transfers.Downloaders
{
    public class FileDownloader
    {
        /// <summary>Bytes written between two progress events.</summary>
        internal const int ChunkSize = 4096;
        readonly ShareFileClient client;
        readonly Item item;

        internal FileDownloader(ShareFileClient client, Item item) { this.client = client; this.item = item; }

        public event EventHandler<TransferEventArgs> OnTransferProgress;

        /// <summary>Writes the file's stored bytes to the stream, with an event after each chunk.</summary>
        public void DownloadTo(Stream output)
        {
            // The file's bytes come from memory in one piece, whereas the SDK streams them from
            // the item's download address.
            var data = S.Find(client.User, item.Id).Data;
            for (int done = 0; done < data.Length;)
            {
                int n = Math.Min(ChunkSize, data.Length - done);
                output.Write(data, done, n);
                done += n;
                if (OnTransferProgress != null)
                    OnTransferProgress(this, new TransferEventArgs { Progress = new TransferProgress { TotalBytes = data.Length, BytesTransferred = done } });
            }
        }
    }
}

namespace ShareFile.Api.Client.Transfers.Uploaders
{
    public class FileUploader
    {
        readonly ShareFileClient client;
        readonly UploadSpecificationRequest request;
        readonly PlatformFileStream file;

        internal FileUploader(ShareFileClient client, UploadSpecificationRequest request, PlatformFileStream file)
        {
            this.client = client; this.request = request; this.file = file;
        }

        /// <summary>Reads the stream to its end and stores it in the request's parent folder.</summary>
        public UploadResponse Upload()
        {
            var buffer = new MemoryStream();
            // The whole stream is buffered and stored in one step, whereas the SDK first asks for
            // an upload specification and then sends the bytes over HTTP to the address it
            // returns.
            file.Stream.CopyTo(buffer);
            var parent = S.Find(client.User, S.IdOf(request.Parent));
            return new UploadResponse { S.ToItem(S.AddFile(parent, request.FileName ?? file.Name, buffer.ToArray(), true), false) };
        }
    }
}
