// Stand-in for the Utopia API server and the legacy SecureDrawer API server, written for this
// project so that part 003 (jalriZaAPI) can run its jobs on loopback. It is not the real service.
// It serves exactly the routes the part's controllers, OAuthController and SecureDrawerApi send:
// the Utopia routes ("Token", "api/...") on http://localhost:<port>/ (54297 is the address
// UtopiaBaseController.SetBaseToLocal() sets) and the legacy routes ("SDPartner/...",
// "SDObject/...", "SDUser/...") on a second loopback port, the base a caller puts in
// SecureDrawerApi.SDBaseUrl. Its state is in memory: accounts, users and roles come from a seed
// (seed.json); tokens, nodes, uploads, comments, triggers, shares, mappings and passwords are made
// from what it is sent. One store backs both APIs; accounts marked "legacy" are served only by the
// legacy routes, the others only by the Utopia routes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UtopiaServer
{
    public sealed class UtopiaStandIn : IDisposable
    {
        // Node system types: workspace 1, cabinet 4, drawer 5, folder 6, file 7.
        const int Workspace = 1, Cabinet = 4, Drawer = 5, Folder = 6, File = 7;
        // Role types as the client's RoleEnum numbers them.
        const int GuestRole = 1, UserRole = 2, GroupRole = 3;

        class Account { public int Id; public string Name; public Guid Identifier; public bool Legacy; }
        class User { public int Id; public string UserName, Password, Name; }
        class Role { public int Id, AccountId, Type; public int? UserId; public string UserName, Name; public bool Admin; }
        class Perm { public long Id, NodeId; public int RoleId; public bool Read, Write, Delete; }
        class Node
        {
            public long Id; public int AccountId, Type; public long? ParentId; public string Name, CreatedBy;
            public long Size; public DateTime CreatedOn, ModifiedOn; public DateTime? Expires;
            public string UploadId, ContentId, Password; public byte[] Pending, Content; public long HighWater;
        }
        class Session { public string Access, Refresh; public int UserId, AccountId, RoleId; public DateTime Expires; }
        class Fail : Exception
        {
            public int Status; public JObject Body;
            public Fail(int status, JObject body) : base((string)(body["error_message"] ?? body["Message"] ?? body["error"])) { Status = status; Body = body; }
        }

        readonly object gate = new object();
        readonly List<Account> accounts = new List<Account>();
        readonly List<User> users = new List<User>();
        readonly List<Role> roles = new List<Role>();
        readonly List<Perm> perms = new List<Perm>();
        readonly List<Node> nodes = new List<Node>();
        readonly List<JObject> comments = new List<JObject>();
        readonly Dictionary<long, Dictionary<int, JObject>> triggers = new Dictionary<long, Dictionary<int, JObject>>();
        readonly Dictionary<string, long> mapToNode = new Dictionary<string, long>();
        readonly Dictionary<long, string> nodeToMap = new Dictionary<long, string>();
        readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        readonly Dictionary<string, Session> legacySessions = new Dictionary<string, Session>();
        readonly Dictionary<string, long> downloads = new Dictionary<string, long>();
        readonly Dictionary<string, HttpListenerContext> uploadsInFlight = new Dictionary<string, HttpListenerContext>();
        readonly HashSet<string> cancelledUploads = new HashSet<string>();
        int nextId = 5000;
        readonly HttpListener utopia = new HttpListener(), legacy = new HttpListener();

        public int UtopiaPort { get; }
        public int LegacyPort { get; }
        public string UtopiaBaseUrl => $"http://localhost:{UtopiaPort}/";
        public string LegacyBaseUrl => $"http://localhost:{LegacyPort}/";

        /// <summary>Loads the seed (JSON text); legacyPort 0 picks a free loopback port.</summary>
        public UtopiaStandIn(string seedJson, int utopiaPort = 54297, int legacyPort = 0)
        {
            UtopiaPort = utopiaPort;
            LegacyPort = legacyPort != 0 ? legacyPort : FreePort();
            Seed(JObject.Parse(seedJson));
        }

        public void Start()
        {
            utopia.Prefixes.Add(UtopiaBaseUrl);
            legacy.Prefixes.Add(LegacyBaseUrl);
            utopia.Start();
            legacy.Start();
            new Thread(() => Loop(utopia, false)) { IsBackground = true }.Start();
            new Thread(() => Loop(legacy, true)) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            try { utopia.Close(); } catch { }
            try { legacy.Close(); } catch { }
        }

        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        #region Seed

        void Seed(JObject seed)
        {
            foreach (var a in seed["accounts"] ?? new JArray())
            {
                var acct = new Account { Id = (int)a["id"], Name = (string)a["name"], Identifier = Guid.Parse((string)a["identifier"]), Legacy = (bool?)a["legacy"] ?? false };
                accounts.Add(acct);
                var ws = AddNode(acct.Id, null, Workspace, acct.Name, "system");
                SeedTree(acct.Id, ws.Id, a["tree"] as JObject, 1);
            }
            foreach (var u in seed["users"] ?? new JArray())
            {
                var user = new User { Id = (int)u["id"], UserName = (string)u["userName"], Password = (string)u["password"], Name = (string)u["name"] };
                users.Add(user);
                foreach (var r in u["roles"] ?? new JArray())
                {
                    var role = new Role { Id = (int)r["id"], AccountId = (int)r["account"], UserId = user.Id, UserName = user.UserName, Name = user.Name, Admin = (bool?)r["admin"] ?? false, Type = ((bool?)r["guest"] ?? false) ? GuestRole : UserRole };
                    roles.Add(role);
                    // Users hold a permission on their workspace; admins also override every node.
                    if (role.Type == UserRole)
                        perms.Add(new Perm { Id = nextId++, NodeId = nodes.First(n => n.AccountId == role.AccountId && n.Type == Workspace).Id, RoleId = role.Id, Read = true, Write = (bool?)r["write"] ?? true, Delete = (bool?)r["delete"] ?? role.Admin });
                }
            }
            foreach (var g in seed["groups"] ?? new JArray())
                roles.Add(new Role { Id = (int)g["id"], AccountId = (int)g["account"], Type = GroupRole, Name = (string)g["name"], UserName = (string)g["name"] });
        }

        // Depth 1 of a tree is a cabinet, depth 2 a drawer, deeper levels folders.
        void SeedTree(int accountId, long parentId, JObject tree, int depth)
        {
            if (tree == null) return;
            foreach (var p in tree.Properties())
                SeedTree(accountId, AddNode(accountId, parentId, depth == 1 ? Cabinet : depth == 2 ? Drawer : Folder, p.Name, "system").Id, p.Value as JObject, depth + 1);
        }

        Node AddNode(int accountId, long? parentId, int type, string name, string createdBy, long size = 0)
        {
            var n = new Node { Id = nextId++, AccountId = accountId, ParentId = parentId, Type = type, Name = name, Size = size, CreatedBy = createdBy, CreatedOn = DateTime.UtcNow, ModifiedOn = DateTime.UtcNow };
            nodes.Add(n);
            return n;
        }

        #endregion

        #region HTTP

        void Loop(HttpListener listener, bool isLegacy)
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); } catch { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx, isLegacy));
            }
        }

        static readonly JsonSerializerSettings IsoDates = new JsonSerializerSettings { DateFormatHandling = DateFormatHandling.IsoDateFormat };
        static readonly JsonSerializerSettings MsDates = new JsonSerializerSettings { DateFormatHandling = DateFormatHandling.MicrosoftDateFormat };

        void Handle(HttpListenerContext ctx, bool isLegacy)
        {
            var res = ctx.Response;
            int status = 200;
            byte[] body;
            string type = "application/json; charset=utf-8";
            try
            {
                byte[] input;
                // A legacy upload stream can be cancelled while its body is still coming in.
                var upload = isLegacy && ctx.Request.Url.AbsolutePath.Equals("/SDObject/UploadFileStream", StringComparison.OrdinalIgnoreCase) ? ctx.Request.Headers["SdFileId"] ?? "" : null;
                if (upload != null)
                    lock (gate)
                    {
                        if (cancelledUploads.Remove(upload)) { ctx.Response.Abort(); return; }
                        uploadsInFlight[upload] = ctx;
                    }
                // The body is read outside the lock, so an upload that never finishes holds no one up.
                try { using (var ms = new MemoryStream()) { ctx.Request.InputStream.CopyTo(ms); input = ms.ToArray(); } }
                finally { if (upload != null) lock (gate) uploadsInFlight.Remove(upload); }
                object result;
                lock (gate)
                {
                    Purge();
                    result = isLegacy ? Legacy(ctx.Request, input) : Utopia(ctx.Request, input);
                }
                if (result is byte[] bytes) { body = bytes; type = "application/octet-stream"; }
                else body = result == null ? new byte[0] : Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(result, isLegacy ? MsDates : IsoDates));
            }
            catch (Fail f) { status = f.Status; body = Encoding.UTF8.GetBytes(f.Body.ToString(Formatting.None)); }
            catch (Exception e)
            {
                status = 500;
                body = Encoding.UTF8.GetBytes(ErrorBody(isLegacy, 500, e.Message).ToString(Formatting.None));
            }
            try
            {
                res.StatusCode = status;
                res.StatusDescription = Regex.Replace(((HttpStatusCode)status).ToString(), "(?<=[a-z])(?=[A-Z])", " ");
                res.ContentType = type;
                res.ContentLength64 = body.Length;
                res.OutputStream.Write(body, 0, body.Length);
                res.Close();
            }
            catch { try { res.Abort(); } catch { } }
        }

        // Utopia errors use its error shape (error_type, error_id, error_message); the legacy API
        // answers with a plain {"Message": ...}.
        static JObject ErrorBody(bool isLegacy, int status, string message) => isLegacy
            ? new JObject { ["Message"] = message }
            : new JObject { ["error_type"] = status == 401 || status == 403 ? 3 : status >= 500 ? 1 : 2, ["error_id"] = status, ["error_message"] = message };

        static Fail Err(int status, string message) => new Fail(status, ErrorBody(false, status, message));
        static Fail LegacyErr(int status, string message) => new Fail(status, ErrorBody(true, status, message));
        static Fail Fault(bool isLegacy, int status, string message) => new Fail(status, ErrorBody(isLegacy, status, message));

        static JToken Json(byte[] input) => input.Length == 0 ? new JObject() : JToken.Parse(Encoding.UTF8.GetString(input));

        static Dictionary<string, string> Form(byte[] input)
        {
            var form = new Dictionary<string, string>();
            foreach (var pair in Encoding.UTF8.GetString(input).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var kv = pair.Split(new[] { '=' }, 2);
                form[Unescape(kv[0])] = kv.Length > 1 ? Unescape(kv[1]) : "";
            }
            return form;
        }

        static string Unescape(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));

        static long Long(string s, string name)
        {
            if (!long.TryParse(s, out var v)) throw Err(400, $"The query value '{name}' is missing or not a number.");
            return v;
        }

        void Purge()
        {
            // An expiration trigger (time, delete) removes its node once its date has passed.
            foreach (var n in nodes.Where(n => n.Expires != null && n.Expires < DateTime.UtcNow).ToList()) Remove(n);
        }

        #endregion

        #region Shared store logic

        static byte[] Encrypt(byte[] plain, string password)
        {
            // The download format of a password-protected file: AES (CBC, PKCS7) with a 16-byte key
            // from PBKDF2 over the password and a fixed salt, the key also serving as IV.
            using (var kdf = new Rfc2898DeriveBytes(password, Encoding.UTF8.GetBytes("secure-drawer-salt")))
            {
                var key = kdf.GetBytes(16);
                using (var aes = new AesManaged { Key = key, IV = key })
                using (var enc = aes.CreateEncryptor())
                    return enc.TransformFinalBlock(plain, 0, plain.Length);
            }
        }

        byte[] Served(Node n) => string.IsNullOrEmpty(n.Password) ? n.Content : Encrypt(n.Content, n.Password);

        Node ParentOf(Node n) => n.ParentId == null ? null : nodes.FirstOrDefault(x => x.Id == n.ParentId);

        // The role's nearest permission on the node or an ancestor; admins get full rights anywhere.
        Perm PermFor(Node n, Role r)
        {
            for (var x = n; x != null; x = ParentOf(x))
            {
                var p = perms.FirstOrDefault(q => q.NodeId == x.Id && q.RoleId == r.Id);
                if (p != null) return p;
            }
            return r.Admin ? new Perm { Id = 0, RoleId = r.Id, Read = true, Write = true, Delete = true } : null;
        }

        Node Find(long id, Role r, bool lg)
        {
            var n = nodes.FirstOrDefault(x => x.Id == id && x.AccountId == r.AccountId);
            if (n == null || PermFor(n, r) == null) throw Fault(lg, 404, $"Node {id} was not found.");
            return n;
        }

        Node Writable(long id, Role r, bool lg)
        {
            var n = Find(id, r, lg);
            if (!PermFor(n, r).Write) throw Fault(lg, 403, $"No write permission on node {id}.");
            return n;
        }

        IEnumerable<Node> Children(long id, Role r) => nodes.Where(n => n.ParentId == id && PermFor(n, r) != null);

        static bool Fits(int parent, int child) =>
            parent == Workspace ? child == Cabinet : parent == Cabinet ? child == Drawer : (parent == Drawer || parent == Folder) && (child == Folder || child == File);

        Node CreateNode(Role r, long parentId, int type, string name, long size, bool lg)
        {
            var parent = Writable(parentId, r, lg);
            if (string.IsNullOrWhiteSpace(name)) throw Fault(lg, 400, "A node needs a name.");
            if (!Fits(parent.Type, type)) throw Fault(lg, 400, $"A node of type {type} cannot be placed in node {parentId} of type {parent.Type}.");
            return AddNode(r.AccountId, parentId, type, name, r.UserName, size);
        }

        void Remove(Node n)
        {
            foreach (var c in nodes.Where(x => x.ParentId == n.Id).ToList()) Remove(c);
            nodes.Remove(n);
            perms.RemoveAll(p => p.NodeId == n.Id);
            comments.RemoveAll(c => (long)c["nodeID"] == n.Id);
            triggers.Remove(n.Id);
            if (nodeToMap.TryGetValue(n.Id, out var m)) { mapToNode.Remove(m); nodeToMap.Remove(n.Id); }
        }

        void SetMapping(long nodeId, string identifier)
        {
            if (nodeToMap.TryGetValue(nodeId, out var old)) mapToNode.Remove(old);
            mapToNode[identifier] = nodeId;
            nodeToMap[nodeId] = identifier;
        }

        void SetExpiry(Node n, DateTime? when) => n.Expires = when?.ToUniversalTime();

        JObject AddComment(Node n, Role r, string text)
        {
            var c = new JObject { ["id"] = nextId++, ["nodeID"] = n.Id, ["createdBy"] = r.Name, ["createdByUserID"] = r.UserId, ["modifiedOn"] = DateTime.UtcNow, ["text"] = text };
            comments.Add(c);
            return c;
        }

        Role AddRole(int accountId, int type, string userName, string name)
        {
            int? userId = null;
            if (type != GroupRole)
            {
                var user = users.FirstOrDefault(u => string.Equals(u.UserName, userName, StringComparison.OrdinalIgnoreCase));
                if (user == null) users.Add(user = new User { Id = nextId++, UserName = userName, Name = name });
                userId = user.Id;
            }
            var role = new Role { Id = nextId++, AccountId = accountId, Type = type, UserId = userId, UserName = userName, Name = name };
            roles.Add(role);
            return role;
        }

        Role SameRole(int accountId, int type, string userName) =>
            roles.FirstOrDefault(x => x.AccountId == accountId && x.Type == type && string.Equals(x.UserName, userName, StringComparison.OrdinalIgnoreCase));

        void Share(long nodeId, int roleId, bool read, bool write, bool delete)
        {
            perms.RemoveAll(p => p.NodeId == nodeId && p.RoleId == roleId);
            perms.Add(new Perm { Id = nextId++, NodeId = nodeId, RoleId = roleId, Read = read, Write = write, Delete = delete });
        }

        User CheckUser(string userName, string password)
        {
            var u = users.FirstOrDefault(x => string.Equals(x.UserName, userName, StringComparison.OrdinalIgnoreCase));
            return u != null && u.Password != null && u.Password == password ? u : null;
        }

        IEnumerable<Role> RolesOf(int userId, bool legacyAccounts) =>
            roles.Where(r => r.UserId == userId && r.Type != GroupRole && accounts.First(a => a.Id == r.AccountId).Legacy == legacyAccounts);

        #endregion

        #region Utopia API

        Session NewSession(int userId, int accountId)
        {
            var s = new Session { Access = Guid.NewGuid().ToString(), Refresh = Guid.NewGuid().ToString("N"), UserId = userId, AccountId = accountId, Expires = DateTime.UtcNow.AddHours(1) };
            sessions[s.Access] = s;
            return s;
        }

        Session SessionOf(string accessToken)
        {
            if (accessToken == null || !sessions.TryGetValue(accessToken, out var s) || s.Expires < DateTime.UtcNow)
                throw new Fail(401, new JObject { ["Message"] = "Authorization has been denied for this request." });
            return s;
        }

        // The role a token acts as: the account chosen with POST api/Authentication, else the first.
        Role RoleOf(Session s) => RolesOf(s.UserId, false).FirstOrDefault(r => s.AccountId == 0 || r.AccountId == s.AccountId)
            ?? throw Err(403, "The user has no role in this account.");

        static JObject TokenError(string error, string description) => new JObject { ["error"] = error, ["error_description"] = description };

        object Token(HttpListenerRequest req, Dictionary<string, string> form)
        {
            var auth = req.Headers["Authorization"] ?? "";
            if (!auth.StartsWith("Basic ") || !Encoding.ASCII.GetString(Convert.FromBase64String(auth.Substring(6))).Contains(":"))
                throw new Fail(401, TokenError("invalid_client", "Client credentials are missing."));
            form.TryGetValue("grant_type", out var grant);
            Session s;
            if (grant == "password")
            {
                form.TryGetValue("username", out var userName);
                form.TryGetValue("password", out var password);
                var known = users.FirstOrDefault(x => string.Equals(x.UserName, userName, StringComparison.OrdinalIgnoreCase));
                // A user with no Utopia account is not known here (401); a wrong password is 400.
                if (known == null || !RolesOf(known.Id, false).Any())
                    throw new Fail(401, TokenError("unauthorized_client", $"The user '{userName}' has no account on this server."));
                if (CheckUser(userName, password) == null)
                    throw new Fail(400, TokenError("invalid_grant", "The user name or password is incorrect."));
                s = NewSession(known.Id, 0);
            }
            else if (grant == "refresh_token")
            {
                form.TryGetValue("refresh_token", out var refresh);
                var old = sessions.Values.FirstOrDefault(x => x.Refresh == refresh);
                if (old == null) throw new Fail(400, TokenError("invalid_grant", "The refresh token is not valid."));
                sessions.Remove(old.Access);
                s = NewSession(old.UserId, old.AccountId);
            }
            else throw new Fail(400, TokenError("unsupported_grant_type", $"The grant type '{grant}' is not supported."));
            return new JObject
            {
                ["access_token"] = s.Access, ["token_type"] = "bearer", ["expires_in"] = 3599, ["refresh_token"] = s.Refresh,
                ["user_id"] = s.UserId, [".issued"] = DateTime.UtcNow, [".expires"] = s.Expires
            };
        }

        static JObject SysPerms(bool on)
        {
            var o = new JObject();
            foreach (var name in new[] { "users", "guests", "groups", "profiles", "nodeManagement", "templates", "systemSettings", "nodeOverride" })
                o[name] = new JObject { ["name"] = name, ["description"] = "", ["enabled"] = on, ["visible"] = true };
            return o;
        }

        JObject AuthAccountJson(Role r, Session s) => new JObject
        {
            ["userID"] = r.UserId, ["roleID"] = r.Id, ["accountName"] = accounts.First(a => a.Id == r.AccountId).Name,
            ["userType"] = r.Type == GuestRole ? "Guest" : "User", ["accessToken"] = s.Access, ["systemPermissions"] = SysPerms(r.Admin),
            ["identifier"] = accounts.First(a => a.Id == r.AccountId).Identifier
        };

        static JObject PermJson(Perm p, long nodeId) => p == null ? null : new JObject
        {
            ["id"] = p.Id, ["nodeID"] = nodeId, ["roleID"] = p.RoleId, ["preview"] = p.Read, ["read"] = p.Read, ["write"] = p.Write, ["delete"] = p.Delete, ["admin"] = p.Id == 0
        };

        JObject RoleJson(Role r) => new JObject
        {
            ["id"] = r.Id, ["accountID"] = r.AccountId, ["userID"] = r.UserId, ["roleType"] = r.Type, ["userName"] = r.UserName, ["name"] = r.Name,
            ["hasLicense"] = r.Type != GroupRole, ["systemPermissions"] = SysPerms(r.Admin), ["memberOfRoles"] = new JArray(), ["roleMembers"] = new JArray(),
            ["permissions"] = new JArray(perms.Where(p => p.RoleId == r.Id).Select(p => PermJson(p, p.NodeId)))
        };

        JObject NodeJson(Node n, Role r)
        {
            var ws = n;
            while (ws.ParentId != null) ws = ParentOf(ws);
            var p = PermFor(n, r);
            return new JObject
            {
                ["id"] = n.Id, ["accountID"] = n.AccountId, ["workspaceID"] = ws.Id, ["parentID"] = n.ParentId, ["name"] = n.Name, ["size"] = n.Size,
                ["permission"] = PermJson(p, n.Id), ["createdBy"] = n.CreatedBy, ["createdOn"] = n.CreatedOn, ["modifiedOn"] = n.ModifiedOn,
                ["fileInfo"] = n.Type != File ? null : new JObject
                {
                    ["id"] = n.Id, ["fileExtension"] = Path.GetExtension(n.Name), ["sizeInBytes"] = n.Size, ["createdOn"] = n.CreatedOn,
                    ["uploadSuccessful"] = n.Content != null, ["uploadIdentifier"] = n.UploadId
                },
                ["systemType"] = n.Type, ["hasChildren"] = nodes.Any(c => c.ParentId == n.Id), ["canShare"] = p != null && p.Write
            };
        }

        object Utopia(HttpListenerRequest req, byte[] input)
        {
            var path = req.Url.AbsolutePath.TrimEnd('/').ToLowerInvariant();
            var q = req.QueryString;
            var m = req.HttpMethod;
            if (path == "/token" && m == "POST") return Token(req, Form(input));
            if (path == "/api/authentication")
            {
                if (m == "GET" && q["accessToken"] != null)
                {
                    var s = SessionOf(q["accessToken"]);
                    var mine = RolesOf(s.UserId, false).ToList();
                    return mine.Count == 1
                        ? new JObject { ["authAccount"] = AuthAccountJson(mine[0], s), ["authAccounts"] = null }
                        : new JObject { ["authAccount"] = null, ["authAccounts"] = new JArray(mine.Select(r => AuthAccountJson(r, s))) };
                }
                if (m == "GET")
                {
                    var u = CheckUser(q["userName"], q["password"]);
                    if (u == null || !RolesOf(u.Id, false).Any()) throw Err(400, "The user name or password is incorrect.");
                    var s = NewSession(u.Id, 0);
                    return new JObject { ["userID"] = u.Id, ["accessToken"] = s.Access, ["refreshToken"] = Guid.Parse(s.Refresh) };
                }
                if (m == "POST")
                {
                    // Chooses the account: the token named in the body (or the bearer) acts as the role.
                    var body = Json(input);
                    var bearer = (req.Headers["Authorization"] ?? "").Replace("Bearer ", "");
                    var s = SessionOf((string)body["accessToken"] ?? bearer);
                    var r = RolesOf(s.UserId, false).FirstOrDefault(x => x.Id == (int?)body["roleID"])
                        ?? throw Err(403, $"Role {body["roleID"]} does not belong to this user.");
                    s.AccountId = r.AccountId;
                    return new JObject
                    {
                        ["accountID"] = r.AccountId, ["userID"] = s.UserId, ["accessToken"] = s.Access, ["userType"] = r.Type, ["displayName"] = r.Name,
                        ["systemPermissions"] = SysPerms(r.Admin), ["multipleAccounts"] = RolesOf(s.UserId, false).Count() > 1
                    };
                }
            }
            if (path == "/api/filedownload" && m == "GET")
            {
                var me0 = RoleOf(SessionOf(q["accessToken"]));
                var n = Find(Long(q["id"], "id"), me0, false);
                if (n.Content == null || n.ContentId != q["fileIdentifier"]) throw Err(404, $"Node {n.Id} has no finished upload '{q["fileIdentifier"]}'.");
                return Served(n);
            }

            var session = SessionOf((req.Headers["Authorization"] ?? "").StartsWith("Bearer ") ? req.Headers["Authorization"].Substring(7) : null);
            var me = RoleOf(session);
            var route = Regex.Match(path, @"^/api/(node|nodebatch|role|rolebatch/query|rolebatch|fileupload|filepassword|legacyfoldermapping|nodetrigger|nodecomment|nodeshare)(?:/(\d+))?$");
            if (!route.Success) throw Err(404, $"No route for {m} {req.Url.AbsolutePath}.");
            var pathId = route.Groups[2].Success ? long.Parse(route.Groups[2].Value) : (long?)null;
            switch (route.Groups[1].Value + " " + m)
            {
                case "node GET":
                    if (q["operation"] == null) return NodeJson(Find(Long(q["id"], "id"), me, false), me);
                    if (q["operation"].Equals("DATA", StringComparison.OrdinalIgnoreCase) || q["id"] == null) return Workspaces(me);
                    return new JArray(Children(Find(Long(q["id"], "id"), me, false).Id, me).Select(n => NodeJson(n, me)));
                case "node POST":
                {
                    var body = Json(input);
                    if (q["operation"] == "root")
                    {
                        if (!me.Admin) throw Err(403, "Only an administrator can create a workspace.");
                        return NodeJson(AddNode(me.AccountId, null, Workspace, (string)body["name"], me.UserName), me);
                    }
                    return NodeJson(CreateNode(me, (long?)body["parentID"] ?? 0, (int?)body["systemType"] ?? 0, (string)body["name"], (long?)body["size"] ?? 0, false), me);
                }
                case "node PUT":
                {
                    var n = Writable(Long(q["id"], "id"), me, false);
                    n.Name = (string)Json(input)["name"] ?? n.Name;
                    n.ModifiedOn = DateTime.UtcNow;
                    return NodeJson(n, me);
                }
                case "node DELETE":
                {
                    var n = Find(Long(q["id"], "id"), me, false);
                    if (!PermFor(n, me).Delete) throw Err(403, $"No delete permission on node {n.Id}.");
                    Remove(n);
                    return null;
                }
                case "nodebatch POST":
                {
                    var items = (JArray)Json(input);
                    if (q["operation"] == "GetChildren")
                        return new JArray(items.Select(i => nodes.FirstOrDefault(n => n.Id == (long)i["batchObject"]["id"] && n.AccountId == me.AccountId))
                            .Where(n => n != null && PermFor(n, me) != null).SelectMany(n => Children(n.Id, me)).Select(n => NodeJson(n, me)));
                    if (q["operation"] == "ADD")
                        return new JArray(items.Select(i =>
                        {
                            var o = (JObject)i["batchObject"];
                            try { return new JObject { ["batchObject"] = NodeJson(CreateNode(me, (long?)o["parentID"] ?? 0, (int?)o["systemType"] ?? 0, (string)o["name"], (long?)o["size"] ?? 0, false), me), ["clientIdentifier"] = i["clientIdentifier"], ["error"] = null, ["exceptionType"] = 0 }; }
                            catch (Fail f) { return new JObject { ["batchObject"] = o, ["clientIdentifier"] = i["clientIdentifier"], ["error"] = f.Message, ["exceptionType"] = 1 }; }
                        }));
                    break;
                }
                case "role GET":
                    if (pathId != null) break;
                    if (q["id"] != null) return RoleJson(roles.FirstOrDefault(r => r.Id == Long(q["id"], "id") && r.AccountId == me.AccountId) ?? throw Err(404, $"Role {q["id"]} was not found."));
                    var search = q["search"] ?? "";
                    return new JArray(roles.Where(r => r.AccountId == me.AccountId && r.Type == Long(q["roleType"], "roleType")
                        && ((r.UserName ?? "").IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0 || (r.Name ?? "").IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0)).Select(RoleJson));
                case "role POST":
                {
                    var body = Json(input);
                    var type = (int?)body["roleType"] ?? UserRole;
                    if (SameRole(me.AccountId, type, (string)body["userName"]) != null) throw Err(409, $"A role named '{body["userName"]}' already exists.");
                    return RoleJson(AddRole(me.AccountId, type, (string)body["userName"], (string)body["name"]));
                }
                case "role PUT":
                {
                    var r = roles.FirstOrDefault(x => x.Id == pathId && x.AccountId == me.AccountId) ?? throw Err(404, $"Role {pathId} was not found.");
                    var body = Json(input);
                    r.Name = (string)body["name"] ?? r.Name;
                    r.UserName = (string)body["userName"] ?? r.UserName;
                    return RoleJson(r);
                }
                case "role DELETE":
                {
                    var r = roles.FirstOrDefault(x => x.Id == pathId && x.AccountId == me.AccountId) ?? throw Err(404, $"Role {pathId} was not found.");
                    roles.Remove(r);
                    perms.RemoveAll(p => p.RoleId == r.Id);
                    return null;
                }
                case "rolebatch/query POST":
                    return new JArray(((JArray)Json(input)).Select(i => roles.FirstOrDefault(r => r.Id == (int)i["batchObject"]["id"] && r.AccountId == me.AccountId)).Where(r => r != null).Select(RoleJson));
                case "rolebatch POST":
                    if (q["operation"] != "CREATE") break;
                    // Creates the roles that are missing; one that exists already comes back as it is.
                    return new JArray(((JArray)Json(input)).Select(i =>
                    {
                        var o = (JObject)i["batchObject"];
                        var type = (int?)o["roleType"] ?? UserRole;
                        var r = SameRole(me.AccountId, type, (string)o["userName"]) ?? AddRole(me.AccountId, type, (string)o["userName"], (string)o["name"]);
                        return new JObject { ["batchObject"] = RoleJson(r), ["clientIdentifier"] = i["clientIdentifier"], ["error"] = null, ["exceptionType"] = 0 };
                    }));
                case "fileupload POST":
                    return new JArray(((JArray)Json(input)).Select(i =>
                    {
                        var n = Writable((long)i["nodeID"], me, false);
                        if (n.Type != File) throw Err(400, $"Node {n.Id} is not a file.");
                        if ((string)i["existingIdentifier"] == null || (string)i["existingIdentifier"] != n.UploadId)
                        {
                            n.UploadId = Guid.NewGuid().ToString("N");
                            n.Pending = new byte[(long?)i["length"] ?? 0];
                            n.HighWater = 0;
                            n.Size = n.Pending.Length;
                        }
                        return new JObject { ["nodeID"] = n.Id, ["uploadIdentifier"] = n.UploadId, ["sizeInBytes"] = n.Size, ["uploadedBytes"] = n.HighWater, ["name"] = n.Name };
                    }));
                case "fileupload PUT":
                {
                    var n = Writable(Long(q["id"], "id"), me, false);
                    if (n.Pending == null || n.UploadId != q["uploadIdentifier"]) throw Err(404, $"Node {n.Id} has no open upload '{q["uploadIdentifier"]}'.");
                    if (q["size"] != null) { var p = n.Pending; Array.Resize(ref p, (int)Long(q["size"], "size")); n.Pending = p; n.Size = p.Length; return null; }
                    var index = Long(q["index"], "index");
                    if (input.Length > 0)
                    {
                        if (index < 0 || index + input.Length > n.Pending.Length) throw Err(400, $"Chunk at {index} of {input.Length} bytes is outside the upload of {n.Pending.Length} bytes.");
                        Buffer.BlockCopy(input, 0, n.Pending, (int)index, input.Length);
                        n.HighWater = Math.Max(n.HighWater, index + input.Length);
                    }
                    if (bool.TryParse(q["complete"], out var complete) && complete)
                    {
                        n.Content = n.Pending.Take((int)n.HighWater).ToArray();
                        n.ContentId = n.UploadId;
                        n.Size = n.Content.Length;
                        n.Pending = null;
                        n.ModifiedOn = DateTime.UtcNow;
                    }
                    return null;
                }
                case "fileupload DELETE":
                {
                    var n = Writable(Long(q["id"], "id"), me, false);
                    if (n.Pending == null || n.UploadId != q["fileIdentifier"]) throw Err(404, $"Node {n.Id} has no open upload '{q["fileIdentifier"]}'.");
                    n.Pending = null;
                    n.UploadId = n.ContentId;
                    return null;
                }
                case "filepassword POST":
                {
                    var body = Json(input);
                    var n = Writable((long?)body["nodeID"] ?? 0, me, false);
                    var pw = (string)body["newPassword"];
                    switch ((int?)body["operation"] ?? 0)
                    {
                        case 0: if (n.Password != pw) throw Err(400, "The password is incorrect."); break;
                        case 3: n.Password = null; break;
                        default: n.Password = pw; break;
                    }
                    return null;
                }
                case "legacyfoldermapping PUT":
                    SetMapping(Find(Long(q["id"], "id"), me, false).Id, q["identifier"]);
                    return null;
                case "legacyfoldermapping GET":
                    if (q["identifer"] != null)
                        return mapToNode.TryGetValue(q["identifer"], out var mapped) && nodes.Any(n => n.Id == mapped && n.AccountId == me.AccountId)
                            ? mapped : throw Err(404, $"No node is mapped to '{q["identifer"]}'.");
                    var mn = Find(Long(q["id"], "id"), me, false);
                    return nodeToMap.TryGetValue(mn.Id, out var ident) ? ident : throw Err(404, $"Node {mn.Id} has no legacy mapping.");
                case "nodetrigger POST":
                {
                    var n = Writable(pathId ?? 0, me, false);
                    var body = (JObject)Json(input);
                    var trigger = (JObject)body["trigger"];
                    trigger["id"] = nextId++;
                    var triggerType = (int?)trigger["triggerType"] ?? 0;
                    if (!triggers.ContainsKey(n.Id)) triggers[n.Id] = new Dictionary<int, JObject>();
                    body["nodeId"] = n.Id;
                    triggers[n.Id][triggerType] = body;
                    // A time trigger that deletes sets the node's expiry (TriggerActionEnum.Delete is 1).
                    if (triggerType == 1 && (int?)trigger["actionType"] == 1) SetExpiry(n, (DateTime?)trigger["calculatedExpirationDate"]);
                    return body;
                }
                case "nodetrigger GET":
                {
                    var n = Find(Long(q["id"], "id"), me, false);
                    var t = q["triggerType"] ?? "";
                    var type = t.Equals("Time", StringComparison.OrdinalIgnoreCase) ? 1 : t.Equals("Event", StringComparison.OrdinalIgnoreCase) ? 2 : (int)Long(t, "triggerType");
                    return triggers.TryGetValue(n.Id, out var byType) && byType.TryGetValue(type, out var found) ? found : throw Err(404, $"Node {n.Id} has no trigger of type {t}.");
                }
                case "nodecomment POST":
                {
                    var body = Json(input);
                    return AddComment(Find((long?)body["nodeID"] ?? 0, me, false), me, (string)body["text"]);
                }
                case "nodecomment GET":
                {
                    var n = Find(Long(q["id"], "id"), me, false);
                    return new JArray(comments.Where(c => (long)c["nodeID"] == n.Id));
                }
                case "nodeshare POST":
                {
                    var body = Json(input);
                    var p = body["permission"] ?? new JObject();
                    var roleIds = (body["roles"] as JArray)?.Select(r => (int)r["id"]).ToList() ?? new List<int> { (int?)p["roleID"] ?? 0 };
                    foreach (var nodeId in (body["nodeIds"] as JArray ?? new JArray()).Select(x => (long)x))
                    {
                        var n = Writable(nodeId, me, false);
                        foreach (var roleId in roleIds)
                        {
                            if (!roles.Any(r => r.Id == roleId && r.AccountId == me.AccountId)) throw Err(404, $"Role {roleId} was not found.");
                            Share(n.Id, roleId, (bool?)p["read"] ?? true, (bool?)p["write"] ?? false, (bool?)p["delete"] ?? false);
                        }
                    }
                    return null;
                }
                case "nodeshare DELETE":
                {
                    var p = perms.FirstOrDefault(x => x.Id == Long(q["id"], "id") && nodes.Any(n => n.Id == x.NodeId && n.AccountId == me.AccountId))
                        ?? throw Err(404, $"Share {q["id"]} was not found.");
                    Writable(p.NodeId, me, false);
                    perms.Remove(p);
                    return null;
                }
            }
            throw Err(404, $"No route for {m} {req.Url.PathAndQuery}.");
        }

        JArray Workspaces(Role me) =>
            new JArray(nodes.Where(n => n.AccountId == me.AccountId && n.Type == Workspace && PermFor(n, me) != null).Select(n => NodeJson(n, me)));

        #endregion

        #region Legacy SecureDrawer API

        JObject SdFile(Node n) => new JObject
        {
            ["id"] = n.Id, ["name"] = n.Name, ["size"] = n.Size, ["uploaded"] = n.CreatedOn, ["folderID"] = n.ParentId, ["folderName"] = ParentOf(n)?.Name,
            ["note"] = string.Concat(comments.Where(c => (long)c["nodeID"] == n.Id).Select(c => (string)c["text"] + "\n"))
        };

        JObject SdFolder(Node n, Role r) => new JObject
        {
            ["id"] = n.Id, ["name"] = n.Name, ["isDrawer"] = n.Type == Drawer, ["parentid"] = n.Type == Drawer ? null : n.ParentId,
            ["sdFiles"] = new JArray(Children(n.Id, r).Where(c => c.Type == File).Select(SdFile))
        };

        JObject SdPermission(Perm p, Node n, Role r) => new JObject
        {
            ["id"] = p.Id, ["loginID"] = r.Id, ["folderID"] = n.Id, ["folder"] = n.Name, ["fullName"] = r.Name, ["companyName"] = "",
            ["member"] = false, ["write"] = p.Write, ["delete"] = p.Delete, ["notify"] = false, ["editPermission"] = false
        };

        JObject SdGuest(Role g) => new JObject
        {
            ["loginID"] = g.Id,
            ["sdGuestUserInfo"] = new JObject { ["login"] = g.UserName, ["fullName"] = g.Name, ["password"] = "", ["companyName"] = "", ["phoneNumber"] = "" },
            ["sdFolderPermissions"] = new JArray(perms.Where(p => p.RoleId == g.Id).Select(p => SdPermission(p, nodes.First(n => n.Id == p.NodeId), g)))
        };

        IEnumerable<Node> LegacyDrawers(Role r) => nodes.Where(n => n.AccountId == r.AccountId && n.Type == Drawer && PermFor(n, r) != null);

        Node LegacyFolder(string id, Role r)
        {
            var n = Find(long.TryParse(id, out var v) ? v : 0, r, true);
            if (n.Type != Drawer && n.Type != Folder) throw LegacyErr(404, $"Node {n.Id} is not a folder.");
            return n;
        }

        Node LegacyFile(string id, Role r)
        {
            var n = Find(long.TryParse(id, out var v) ? v : 0, r, true);
            if (n.Type != File) throw LegacyErr(404, $"Node {n.Id} is not a file.");
            return n;
        }

        Node LegacyDownload(string id, Role r)
        {
            if (id == null || !downloads.TryGetValue(id, out var nodeId)) throw LegacyErr(404, $"Download '{id}' is not open.");
            return LegacyFile(nodeId.ToString(), r);
        }

        object Legacy(HttpListenerRequest req, byte[] input)
        {
            var path = req.Url.AbsolutePath.TrimEnd('/').ToLowerInvariant();
            var h = req.Headers;
            if (req.HttpMethod != "POST") throw LegacyErr(405, "Only POST is served.");
            if (string.IsNullOrEmpty(h["ApiKey"])) throw LegacyErr(401, "The ApiKey header is missing.");
            if (path == "/sdpartner/getlogins")
            {
                var u = CheckUser(h["SDUserName"], h["SDUserPassword"]) ?? throw LegacyErr(401, "The user name or password is incorrect.");
                return new JArray(RolesOf(u.Id, true).Select(r =>
                {
                    var a = accounts.First(x => x.Id == r.AccountId);
                    return new JObject
                    {
                        ["accountID"] = a.Id, ["login"] = u.UserName, ["password"] = h["SDUserPassword"], ["loginID"] = r.Id, ["utopiaMfaToken"] = null,
                        ["isAdmin"] = r.Admin, ["mappingIdentifier"] = a.Identifier.ToString(), ["organization"] = a.Name
                    };
                }));
            }
            if (path == "/sdpartner/generatesdauthtoken")
            {
                var login = Json(input);
                var u = CheckUser((string)login["login"], (string)login["password"]) ?? throw LegacyErr(401, "The user name or password is incorrect.");
                var r = RolesOf(u.Id, true).FirstOrDefault(x => x.AccountId == (int?)login["accountID"])
                    ?? throw LegacyErr(401, $"The user has no login for account {login["accountID"]}.");
                // A legacy token has two parts, "<loginID>:<key>".
                var s = new Session { Access = r.Id + ":" + Guid.NewGuid().ToString("N"), UserId = u.Id, AccountId = r.AccountId, RoleId = r.Id };
                legacySessions[s.Access] = s;
                return s.Access;
            }
            var token = h["SDAuthToken"];
            if (token == null || !legacySessions.TryGetValue(token, out var session)) throw LegacyErr(401, "The SDAuthToken is not valid.");
            var me = roles.First(r => r.Id == session.RoleId);
            switch (path)
            {
                case "/sdobject/getfolder": return SdFolder(LegacyFolder(h["SdFolderId"], me), me);
                case "/sdobject/getfolderbymappingidentifier":
                    var mid = h["MappingIdentifier"] ?? "";
                    return SdFolder(LegacyFolder(mapToNode.TryGetValue(mid, out var mapped) ? mapped.ToString() : throw LegacyErr(404, $"No folder is mapped to '{mid}'."), me), me);
                case "/sdobject/getdrawers": return new JArray(LegacyDrawers(me).Select(n => SdFolder(n, me)));
                case "/sdobject/getfolders":
                    // Folder id 1 stands for the top: the account's drawers.
                    if (h["SdFolderId"] == "1") return new JArray(LegacyDrawers(me).Select(n => SdFolder(n, me)));
                    return new JArray(Children(LegacyFolder(h["SdFolderId"], me).Id, me).Where(n => n.Type == Folder).Select(n => SdFolder(n, me)));
                case "/sdobject/createfile":
                {
                    var up = Json(input);
                    var n = CreateNode(me, (long?)up["folderID"] ?? 0, File, (string)up["name"], (long?)up["size"] ?? 0, true);
                    if (!string.IsNullOrWhiteSpace((string)up["note"])) AddComment(n, me, (string)up["note"]);
                    SetExpiry(n, (DateTime?)up["expiration"]);
                    n.Password = string.IsNullOrEmpty((string)up["passsword"]) ? null : (string)up["passsword"];
                    return SdFile(n);
                }
                case "/sdobject/getfoldermappingidentifier":
                {
                    var n = Find(long.TryParse(h["SdFolderId"], out var v) ? v : 0, me, true);
                    if (!nodeToMap.ContainsKey(n.Id)) SetMapping(n.Id, Guid.NewGuid().ToString());
                    return nodeToMap[n.Id];
                }
                case "/sdobject/uploadfilecancel":
                {
                    // Cancelling drops a file whose content never arrived, and cuts off its upload
                    // stream if one is coming in (or refuses it when it comes).
                    var n = nodes.FirstOrDefault(x => x.Id.ToString() == h["SdFileId"] && x.AccountId == me.AccountId && x.Type == File);
                    if (n == null || n.Content != null) return false;
                    if (uploadsInFlight.TryGetValue(h["SdFileId"], out var inFlight)) inFlight.Response.Abort();
                    else cancelledUploads.Add(h["SdFileId"]);
                    Remove(n);
                    return true;
                }
                case "/sdobject/uploadfilestream":
                {
                    var n = LegacyFile(h["SdFileId"], me);
                    if (!PermFor(n, me).Write) throw LegacyErr(403, $"No write permission on node {n.Id}.");
                    n.Content = input;
                    n.Size = input.Length;
                    n.UploadId = n.ContentId = Guid.NewGuid().ToString("N");
                    if (!string.IsNullOrEmpty(h["Password"])) n.Password = h["Password"];
                    return true;
                }
                case "/sdobject/downloadfileopen":
                {
                    var n = LegacyFile(h["SdFileId"], me);
                    if (n.Content == null) throw LegacyErr(404, $"File {n.Id} has no content yet.");
                    var id = Guid.NewGuid().ToString("N");
                    downloads[id] = n.Id;
                    return id;
                }
                case "/sdobject/downloadfilestream": return Served(LegacyDownload(h["DownloadIdentifier"], me));
                case "/sdobject/downloadfilesize": return Served(LegacyDownload(h["DownloadIdentifier"], me)).LongLength;
                case "/sdobject/downloadfileclose": return h["DownloadIdentifier"] != null && downloads.Remove(h["DownloadIdentifier"]);
                case "/sduser/getadminuser":
                {
                    var r = roles.FirstOrDefault(x => x.Id.ToString() == h["LoginID"] && x.AccountId == me.AccountId && x.Type == UserRole)
                        ?? throw LegacyErr(404, $"Login {h["LoginID"]} was not found.");
                    return new JObject
                    {
                        ["sdAdminInfo"] = new JObject { ["loginID"] = r.Id, ["login"] = r.UserName, ["fullName"] = r.Name, ["password"] = "", ["permissionAllDrawers"] = r.Admin, ["permissionAllGuestUsers"] = r.Admin },
                        ["sdFolderPermissions"] = new JArray(LegacyDrawers(r).Select(n => SdPermission(PermFor(n, r), n, r)))
                    };
                }
                case "/sduser/getguestuser":
                    return SdGuest(roles.FirstOrDefault(x => x.Id.ToString() == h["LoginID"] && x.AccountId == me.AccountId && x.Type == GuestRole)
                        ?? throw LegacyErr(404, $"Guest {h["LoginID"]} was not found."));
                case "/sduser/getguestusers": return new JArray(roles.Where(r => r.AccountId == me.AccountId && r.Type == GuestRole).Select(SdGuest));
                case "/sduser/getadminusergroups": return new JArray(roles.Where(r => r.AccountId == me.AccountId && r.Type == GroupRole).Select(r => new JObject { ["id"] = r.Id, ["name"] = r.Name }));
                case "/sduser/createguestuser":
                {
                    var ng = Json(input);
                    var login = (string)ng["login"];
                    if (string.IsNullOrWhiteSpace(login)) throw LegacyErr(400, "A guest needs a login.");
                    var g = SameRole(me.AccountId, GuestRole, login) ?? AddRole(me.AccountId, GuestRole, login, (string)ng["fullName"]);
                    if ((bool?)ng["addDrawer"] ?? false)
                    {
                        // The guest's drawer is named after its login, in the "SecureDrawer" cabinet.
                        var ws = nodes.First(n => n.AccountId == me.AccountId && n.Type == Workspace);
                        var cabinet = nodes.FirstOrDefault(n => n.ParentId == ws.Id && n.Type == Cabinet && n.Name == "SecureDrawer")
                            ?? CreateNode(me, ws.Id, Cabinet, "SecureDrawer", 0, true);
                        var drawer = nodes.FirstOrDefault(n => n.ParentId == cabinet.Id && n.Type == Drawer && string.Equals(n.Name, login, StringComparison.OrdinalIgnoreCase))
                            ?? CreateNode(me, cabinet.Id, Drawer, login, 0, true);
                        Share(drawer.Id, g.Id, true, (bool?)ng["write"] ?? false, (bool?)ng["delete"] ?? false);
                    }
                    return SdGuest(g);
                }
            }
            throw LegacyErr(404, $"No route for {req.Url.AbsolutePath}.");
        }

        #endregion
    }
}
