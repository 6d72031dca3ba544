// Stand-in for the ShareFile service, written for this project (not the vendor's code): an
// in-process store of accounts, folders, files with versions, favourites, shares and sent mail.
// The stand-in SDK in this folder works on it; every answer is computed from what is stored.
using System;
using System.Collections.Generic;
using System.Linq;
using ShareFile.Api.Client.Exceptions;
using ShareFile.Api.Client.Security.Authentication.OAuth2;
using ShareFile.Api.Models;

namespace ShareFileStandIn
{
    /// <summary>An e-mail the service sent: Kind is "send" (items shared) or "request" (upload asked for).</summary>
    public class Mail
    {
        public string Kind, From, Subject, Body;
        public List<string> To;
        public Share Share;
    }

    internal class Node
    {
        public string Id, Name, ParentId, StreamId, Account, Alias;
        public bool IsFolder;
        public byte[] Data;
        public DateTime Created;
        public int Seq;
    }

    internal class User
    {
        public string Id, Name, Password, Account, Access, Refresh;
        public Dictionary<string, string> Roots = new Dictionary<string, string>();
        public List<string> Favorites = new List<string>();
    }

    public static class Service
    {
        static List<User> users = new List<User>();
        static Dictionary<string, Node> nodes = new Dictionary<string, Node>();
        static int next;

        /// <summary>Link shares and the shares behind sent mail, in the order made.</summary>
        public static List<Share> Shares { get; private set; } = new List<Share>();
        public static List<Mail> Mails { get; private set; } = new List<Mail>();

        /// <summary>
        /// Drops all state and loads accounts from seed lines "subdomain username password"
        /// (blank lines and lines starting with # are skipped). Each user gets a home folder
        /// ("home", "top"), a file box ("box") and connectors ("connectors"); each subdomain one
        /// shared root ("allshared").
        /// </summary>
        public static void Seed(IEnumerable<string> lines)
        {
            users = new List<User>(); nodes = new Dictionary<string, Node>(); next = 0;
            Shares = new List<Share>(); Mails = new List<Mail>();
            var shared = new Dictionary<string, string>();
            foreach (var line in lines.Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
            {
                var p = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                var u = new User { Id = NewId("us"), Account = p[0], Name = p[1], Password = p[2] };
                if (!shared.ContainsKey(u.Account)) shared[u.Account] = Root(u.Account, "allshared", "Shared Folders");
                u.Roots["home"] = u.Roots["top"] = Root(u.Account, "top", "My Files & Folders");
                u.Roots["box"] = Root(u.Account, "box", "File Box");
                u.Roots["connectors"] = Root(u.Account, "connectors", "Connectors");
                u.Roots["allshared"] = shared[u.Account];
                users.Add(u);
            }
        }

        /// <summary>Marks a folder the user can see as one of the user's favourites.</summary>
        public static void AddFavorite(string username, string folderId)
        {
            var u = users.First(x => x.Name == username);
            u.Favorites.Add(Find(u, folderId).Id);
        }

        static string NewId(string prefix) { return prefix + (++next).ToString("D6"); }

        static string Root(string account, string alias, string name)
        {
            return Add(new Node { Account = account, Alias = alias, Name = name, IsFolder = true }).Id;
        }

        static Node Add(Node n)
        {
            n.Id = NewId(n.IsFolder ? "fo" : "fi");
            n.Seq = next;
            n.Created = DateTime.Now;
            nodes[n.Id] = n;
            return n;
        }

        // ---- accounts and tokens ----

        internal static OAuthToken Grant(string username, string password, string subdomain, string appcp)
        {
            var u = users.FirstOrDefault(x => x.Name == username && x.Password == password
                && (String.IsNullOrEmpty(subdomain) || x.Account == subdomain));
            if (u == null) throw new OAuthErrorException("invalid_grant: wrong user name or password");
            return Issue(u, appcp);
        }

        internal static OAuthToken Refresh(string refreshToken, string appcp)
        {
            var u = users.FirstOrDefault(x => refreshToken != null && x.Refresh == refreshToken);
            if (u == null) throw new OAuthErrorException("invalid_grant: unknown refresh token");
            return Issue(u, appcp);
        }

        static OAuthToken Issue(User u, string appcp)
        {
            u.Access = Guid.NewGuid().ToString("N");
            u.Refresh = Guid.NewGuid().ToString("N");
            return new OAuthToken
            {
                AccessToken = u.Access, RefreshToken = u.Refresh, Subdomain = u.Account, ExpiresIn = 28800,
                ApiControlPlane = "sf-api.com", ApplicationControlPlane = appcp ?? "sharefile.com"
            };
        }

        internal static User UserOf(string accessToken)
        {
            var u = users.FirstOrDefault(x => accessToken != null && x.Access == accessToken);
            if (u == null) throw new UnauthorizedAccessException("Invalid or expired access token");
            return u;
        }

        internal static User UserById(User caller, string id)
        {
            return String.IsNullOrEmpty(id) ? caller : users.First(x => x.Id == id && x.Account == caller.Account);
        }

        // ---- items ----

        /// <summary>The id inside the last parentheses of an entity URI, as in ".../Items(fo000001)".</summary>
        internal static string IdOf(Uri uri)
        {
            var s = uri.OriginalString;
            int a = s.LastIndexOf('('), b = s.LastIndexOf(')');
            return s.Substring(a + 1, b - a - 1);
        }

        static Node RootOf(Node n) { while (n.ParentId != null) n = nodes[n.ParentId]; return n; }

        static bool Visible(User u, Node n) { return u.Roots.ContainsValue(RootOf(n).Id); }

        /// <summary>An item, a stream (its current version) or an alias the user may see.</summary>
        internal static Node Find(User u, string id)
        {
            string rootId;
            if (id != null && u.Roots.TryGetValue(id, out rootId)) return nodes[rootId];
            Node n = null;
            if (id != null && !nodes.TryGetValue(id, out n)) n = Versions(id).FirstOrDefault();
            if (n == null || !Visible(u, n)) throw new Exception("Item not found: " + id);
            return n;
        }

        /// <summary>The versions of a stream, newest (current) first.</summary>
        internal static List<Node> Versions(string streamId)
        {
            return nodes.Values.Where(n => n.StreamId == streamId).OrderByDescending(n => n.Seq).ToList();
        }

        static bool IsCurrent(Node n) { return n.IsFolder || Versions(n.StreamId)[0] == n; }

        internal static List<Node> Children(Node folder)
        {
            return nodes.Values.Where(n => n.ParentId == folder.Id && IsCurrent(n)).OrderBy(n => n.Seq).ToList();
        }

        static List<Node> Ancestors(Node n)
        {
            var list = new List<Node>();
            while (n.ParentId != null) list.Insert(0, n = nodes[n.ParentId]);
            return list;
        }

        static long Size(Node n) { return n.IsFolder ? Children(n).Sum(c => Size(c)) : n.Data.Length; }

        static string PathOf(Node n) { return "/" + String.Join("/", Ancestors(n).Select(a => a.Id)); }

        internal static Uri UriOf(Node n) { return new Uri("https://" + n.Account + ".sf-api.com/sf/v3/Items(" + n.Id + ")"); }

        internal static Item ToItem(Node n, bool withChildren)
        {
            var item = n.IsFolder ? new Folder() : new Item();
            item.Id = n.Id;
            item.Name = item.FileName = n.Name;
            item.CreationDate = n.Created;
            item.FileSizeBytes = Size(n);
            item.StreamID = n.StreamId;
            item.Path = PathOf(n);
            item.url = UriOf(n);
            item.Parent = n.ParentId == null ? null : new Folder { Id = n.ParentId, url = UriOf(nodes[n.ParentId]) };
            if (withChildren && n.IsFolder) ((Folder)item).Children = Children(n).Select(c => ToItem(c, false)).ToList();
            return item;
        }

        /// <summary>The trail above an item, top first; a root shows under its alias.</summary>
        internal static List<Item> Breadcrumbs(Node n)
        {
            return Ancestors(n).Select(a => a.Alias == null ? ToItem(a, false) : new Folder { Id = a.Alias, Name = a.Name, FileName = a.Name }).ToList();
        }

        internal static Node CreateFolder(Node parent, string name)
        {
            if (!parent.IsFolder) throw new InvalidOperationException("Not a folder: " + parent.Id);
            return Add(new Node { Account = parent.Account, ParentId = parent.Id, Name = name, IsFolder = true });
        }

        /// <summary>Stores a file; a file of that name in the folder gets it as its new version.</summary>
        internal static Node AddFile(Node parent, string name, byte[] data, bool overwrite)
        {
            var same = Children(parent).FirstOrDefault(c => !c.IsFolder && c.Name == name);
            if (same != null && !overwrite) throw new InvalidOperationException("A file of that name exists: " + name);
            var n = Add(new Node { Account = parent.Account, ParentId = parent.Id, Name = name, Data = data });
            n.StreamId = same != null ? same.StreamId : "st" + n.Id.Substring(2);
            return n;
        }

        internal static Node Copy(Node n, Node target, bool overwrite)
        {
            if (!n.IsFolder) return AddFile(target, n.Name, n.Data, overwrite);
            var copy = CreateFolder(target, n.Name);
            foreach (var c in Children(n)) Copy(c, copy, overwrite);
            return copy;
        }

        internal static void Rename(Node n, string name)
        {
            foreach (var v in n.IsFolder ? new List<Node> { n } : Versions(n.StreamId)) v.Name = name;
        }

        internal static void Delete(Node n)
        {
            if (n.IsFolder) foreach (var c in nodes.Values.Where(c => c.ParentId == n.Id).ToList()) Delete(c);
            foreach (var v in n.IsFolder ? new List<Node> { n } : Versions(n.StreamId)) nodes.Remove(v.Id);
        }

        internal static List<SearchResult> Search(User u, string text, int count)
        {
            var found = nodes.Values.Where(n => n.ParentId != null && Visible(u, n) && IsCurrent(n)
                    && n.Name.IndexOf(text ?? "", StringComparison.OrdinalIgnoreCase) >= 0)
                .OrderBy(n => n.Seq)
                .Select(n => new SearchResult
                {
                    ItemID = n.Id, FileName = n.Name, ParentID = n.ParentId, ItemType = n.IsFolder ? "folder" : "file",
                    Path = PathOf(n), ParentSemanticPath = "/" + String.Join("/", Ancestors(n).Select(a => a.Name))
                });
            return (count > 0 ? found.Take(count) : found).ToList();
        }

        internal static List<FavoriteFolder> Favorites(User u)
        {
            return u.Favorites.Where(nodes.ContainsKey).Select(id => new FavoriteFolder
            {
                Id = "userid=" + u.Id + ",itemid=" + id, FolderName = nodes[id].Name, Path = PathOf(nodes[id])
            }).ToList();
        }

        // ---- shares and mail ----

        internal static Share AddShare(User u, Share share)
        {
            var items = share.Items != null ? share.Items.Select(i => i.Id) : new[] { share.Parent.Id };
            foreach (var id in items) Find(u, id);
            share.Uri = new Uri("https://" + u.Account + ".sharefile.com/d-" + NewId("s"));
            Shares.Add(share);
            return share;
        }

        internal static Share Send(User u, ShareSendParams p)
        {
            var share = AddShare(u, new Share
            {
                Items = p.Items.Select(id => new Item { Id = id }).ToArray(), MaxDownloads = p.MaxDownloads,
                ExpirationDate = DateTime.Now.AddDays(p.ExpirationDays), RequireUserInfo = p.RequireUserInfo,
                RequireLogin = p.RequireLogin, IsViewOnly = p.IsViewOnly, ShareType = ShareType.Send
            });
            // The mail is only added to Mails here and nothing is sent, whereas the ShareFile
            // service e-mails the share to each address in Emails.
            Mails.Add(new Mail { Kind = "send", From = u.Name, To = p.Emails.ToList(), Subject = p.Subject, Body = p.Body, Share = share });
            return share;
        }

        /// <summary>Serves a hand-built request; only POST Shares/Request is known.</summary>
        internal static object Execute(User u, string entity, string action, string method, object body)
        {
            var p = body as ShareRequestParams;
            if (entity != "Shares" || action != "Request" || method != "POST" || p == null)
                throw new NotSupportedException(method + " " + entity + "/" + action);
            var share = AddShare(u, new Share
            {
                Parent = new Folder { Id = p.FolderId }, ExpirationDate = DateTime.Now.AddDays(p.ExpirationDays),
                RequireLogin = p.RequireLogin, IsViewOnly = p.IsViewOnly, Settings = new ShareSettings { NotifyOnUse = p.NotifyOnUpload }
            });
            // As with Send, the request is only added to Mails here, whereas the ShareFile service
            // e-mails the upload request to each address in Emails.
            Mails.Add(new Mail { Kind = "request", From = u.Name, To = p.Emails.ToList(), Subject = p.Subject, Body = p.Body, Share = share });
            return share;
        }
    }
}
