/*
 * Wraps the ShareFile REST client for password-grant login, token refresh, uploads, downloads,
 * browsing, search, version handling, renames, deletes, and email or link shares. Methods keep no
 * client or session between calls: each one takes an AccessTokensModel from Authenticate or
 * RefreshAccessToken and builds a fresh authorized client through CreateRestSfClient. Item ids
 * become Items(id) URLs built from the token's subdomain and control plane. Placeholder ids from
 * ShareFileReservedItemModels stand for virtual roots such as My Files and Folders; they are
 * either mapped to real server items or answered locally. File-sharing methods upload the data
 * first and then share the returned ids.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ixveDor.Classes;
using ixveDor.Utils;
using ShareFile.Api.Client;
using ShareFile.Api.Client.Exceptions;
using ShareFile.Api.Client.FileSystem;
using ShareFile.Api.Client.Requests;
using ShareFile.Api.Client.Requests.Filters;
using ShareFile.Api.Client.Security.Authentication.OAuth2;
using ShareFile.Api.Client.Transfers;
using ShareFile.Api.Client.Transfers.Downloaders;
using ShareFile.Api.Client.Transfers.Uploaders;
using ShareFile.Api.Models;

namespace ixveDor.Api
{
    /// <summary>
    /// Stateless apart from its constants, so one instance can serve any number of token sets.
    /// </summary>
    public class ShareFileApi
    {
        /// <summary>
        /// Default client credentials, used when a login model leaves them empty and as the default
        /// arguments of RefreshAccessToken.
        /// </summary>
        private const string ClientId = "<client-id>";
        private const string ClientSecret = "<client-secret>";

        /// <summary>
        /// Control-plane domain sent with the password grant in Authenticate.
        /// </summary>
        private const string DefaultAppcp = "sharefile.com";

        /// <summary>
        /// Runs Authenticate with fixed sample credentials and discards the returned tokens.
        /// </summary>
        public static void TestShareFileAPI()
        {
            var api = new ShareFileApi();
            var login = new ShFileLoginModel() {Username = "test.user@example.com", Password = "<password>", Subdomain = "sampledev", ClientId = ClientId, ClientSecret = ClientSecret};
            api.Authenticate(login);
        }

        /// <summary>
        /// Get authentication tokens
        /// </summary>
        public AccessTokensModel Authenticate(ShFileLoginModel shFileLogin)
        {
            // Only OAuthErrorException is translated; network or other client exceptions reach the
            // caller unchanged.
            try
            {
                // Missing client credentials are filled in on the caller's model itself, so the
                // model keeps the defaults afterwards.
                if (String.IsNullOrEmpty(shFileLogin.ClientId)) shFileLogin.ClientId = ClientId;
                if (String.IsNullOrEmpty(shFileLogin.ClientSecret)) shFileLogin.ClientSecret = ClientSecret;

                // The grant always goes to the fixed secure root endpoint, because the account's
                // subdomain URL is not known until the token comes back.
                var service = new OAuthService(new ShareFileClient("https://secure.sf-api.com/sf/v3/"), shFileLogin.ClientId, shFileLogin.ClientSecret);
                var request = service.GetPasswordGrantRequestQuery(shFileLogin.Username, shFileLogin.Password, shFileLogin.Subdomain, DefaultAppcp);
                var oauthToken = request.Execute();

                return new AccessTokensModel(oauthToken);
            }
            catch (OAuthErrorException)
            {
                // Any OAuth error from the grant is reported as a bad password, whatever the
                // server's actual reason.
                throw new InvalidPasswordException();
            }
        }

        /// <summary>
        /// Share files via email in ShareFile
        /// </summary>
        /// <param name="tokens">Sharefile tokens model</param>
        /// <param name="subject">Subject of the message</param>
        /// <param name="message">Body of the message</param>
        /// <param name="recipients">Recipients of the message</param>
        /// <param name="maxDownloads">Max downloads</param>
        /// <param name="requireUserInfo">Require user info</param>
        /// <param name="expiration">Share expiration in days</param>
        /// <param name="data">Data of the files to be uploaded and shared</param>
        public void ShareFileWithEmail(AccessTokensModel tokens, string subject, string message, List<string> recipients,
            int maxDownloads, bool requireUserInfo, bool notify, int expiration, ShareFileDataModel[] data, string folderId)
        {
            // upload files and share via email:
            string[] idsOfUploadedFiles = UploadFileAngGetItemId(tokens, data, folderId);
            // With an empty data array no ids come back, and PerformCreateEmailShareRequest then
            // returns without sending anything.
            PerformCreateEmailShareRequest(tokens, 
                                            message: message,
                                            subject: subject,
                                            recipients: recipients,
                                            maxDownloads: maxDownloads,
                                            requireUserInfo: requireUserInfo,
                                            notify: notify,
                                            expiration: expiration,
                                            itemIds: idsOfUploadedFiles
                                            );

        }

        /// <summary>
        /// Shares an existing folder by id without uploading anything; the folder id is the single
        /// item of the share.
        /// </summary>
        public void ShareFolderWithEmail(AccessTokensModel tokens, string subject, string message, List<string> recipients,
            int maxDownloads, bool requireUserInfo, bool notify, int expiration, string shareFileFolderId)
        {
            // share folder via email
            PerformCreateEmailShareRequest(tokens,
                                            message,
                                            subject: subject,
                                            recipients: recipients,
                                            maxDownloads: maxDownloads,
                                            requireUserInfo: requireUserInfo,
                                            notify: notify,
                                            expiration: expiration,
                                            itemIds: new string[] { shareFileFolderId }
                                            );
        }

        /// <summary>
        /// Asks the recipients to upload files into the given folder by posting ShareRequestParams
        /// to Shares/Request.
        /// </summary>
        public void RequestFileWithEmail(AccessTokensModel tokens, string folderId, string subject, string message, List<string> recipients,
            int maxDownloads, bool requireUserInfo, bool notify, int expiration)
        {
            var client = CreateRestSfClient(tokens);
            var parameters = new ShareRequestParams
            {
                Subject = subject,
                Body = message,
                CcSender = false,
                Emails = recipients,
                ExpirationDays = expiration,
                IsViewOnly = false,
                NotifyOnUpload = notify,
                RequireLogin = false,
                FolderId = folderId
            };
            // Built as a raw Query instead of a typed Shares call so the request can be sent as a
            // POST to the Request action with this body.
            var query = new Query<Share>(client);
            query.From("Shares");
            query.Action("Request");
            query.Body = parameters;
            query.HttpMethod = "POST";
            query.Execute();
        }

        /// <summary>
        /// Share files via link in ShareFile
        /// </summary>
        /// <param name="tokens">Sharefile tokens model</param>
        /// <param name="maxDownloads">Max downloads</param>
        /// <param name="requireUserInfo">Require user info</param>
        /// <param name="expiration">Share expiration in days</param>
        /// <param name="data">Data of the files to be uploaded and shared</param>
        public string ShareFileWithLink(AccessTokensModel tokens, int maxDownloads, bool requireUserInfo, bool notify,
            int expiration, ShareFileDataModel[] data, string folderId)
        {
            // Ids come back in the same order as data, one per uploaded file.
            string[] idsOfUploadedFiles = UploadFileAngGetItemId(tokens, data, folderId);

            // Returns an empty string when nothing was uploaded, because the helper skips the
            // share request for an empty id list.
            return PerformCreateLinkShareRequestAndGetLink(  tokens,
                                                        maxDownloads: maxDownloads,
                                                        requireUserInfo: requireUserInfo,
                                                        notify: notify,
                                                        expiration: expiration,
                                                        itemIds: idsOfUploadedFiles);
        }

        public string ShareFolderWithLink(AccessTokensModel tokens, int maxDownloads, bool requireUserInfo, bool notify,
            int expiration, string shareFileFolderId)
        {
            // share via link
            return PerformCreateLinkShareRequestAndGetLink(tokens,
                                                        maxDownloads: maxDownloads,
                                                        requireUserInfo: requireUserInfo,
                                                        notify: notify,
                                                        expiration: expiration,
                                                        itemIds: new string[] { shareFileFolderId }
                                                        );
        }

        /// <summary>
        /// Creates a request-type share on the folder so people with the link can upload into it;
        /// the absolute link is returned.
        /// </summary>
        public string RequestFileWithLink(AccessTokensModel tokens, string folderId,
            int maxDownloads, bool requireUserInfo, bool notify, int expiration)
        {
            var client = CreateRestSfClient(tokens);
            // ExpirationDate is local now plus the given number of days, e.g. 30 gives a share
            // that ends thirty days from this call.
            var share = new Share
                        {
                            ExpirationDate = DateTime.Now.AddDays(expiration),
                            IsViewOnly = false,
                            MaxDownloads = maxDownloads,
                            RequireLogin = false,
                            RequireUserInfo = requireUserInfo,
                            UsesStreamIDs = false,
                            ShareType = ShareType.Request, 
                            Parent = new Folder { Id = folderId },
                            Settings = new ShareSettings { NotifyOnUse = notify }
                        };
            var uri = client.Shares.Create(share, false).Execute().Uri;
            return uri.AbsoluteUri;
        }

        /// <summary>
        /// Searches item names under the given parent ids and returns the matches with paths that
        /// the rest of the app can read.
        /// </summary>
        public List<ShareFileSearchModel> Search(AccessTokensModel tokens, string searchCriteria, List<string> parentIds, int searchCount)
        {
            var client = CreateRestSfClient(tokens);
            // The reserved My Files and Folders id is swapped for the real home item id in the
            // caller's own list, so the search and the filter below use a server id.
            var topItemIndex = parentIds.IndexOf(ShareFileReservedItemModels.MyFilesAndFolders.Id);
            // The home id is fetched even when the reserved id is absent, because it is also
            // needed to map ParentID and Path back below.
            var topId = client.Items.Get(GetItemUri(tokens, "home")).Execute().Id;
            if (topItemIndex != -1) parentIds[topItemIndex] = topId;
            var options = new SearchQuery
            {
                Query = new Query
                        {
                            SearchQuery = searchCriteria,
                            ItemNameOnly = true,
                            ParentID = parentIds
                        },
                Paging = new QueryPaging
                        {
                            Count = searchCount
                        }
            };

            // Server results are filtered again: an item stays only if one of its Path segments is
            // a requested parent id or it is itself one of them.
            return client.Items.AdvancedSearch(options).Execute().Results
                .Where(x => x.Path.Split('/').Intersect(parentIds).Any() || parentIds.Contains(x.ItemID))
                .ToList()
                .Select(x => new ShareFileSearchModel
                {
                    Id = x.ItemID,
                    FileName = x.FileName,
                    ParentId = x.ParentID == topId ? ShareFileReservedItemModels.MyFilesAndFolders.Id : x.ParentID,
                    IsFolder = x.ItemType == "folder",
                    SemanticPath = x.ParentSemanticPath + "/" + x.FileName,
                    IdPath = x.Path.Replace(topId, ShareFileReservedItemModels.MyFilesAndFolders.Id) + "/" + x.ItemID
                }).ToList();
        }

        /// <summary>
        /// 1. Retrieve an item.
        /// 2. Retrieve containing stream of item.
        /// </summary>
        /// <param name="tokens">Accesstokens model</param>
        /// <param name="shareFileId">Share file id</param>
        /// <returns>List of item ids</returns>
        public List<string> GetShareFileVersions(AccessTokensModel tokens, string shareFileId)
        {
            // Each entry is "id|creation date|id|flag", with the flag "True" only for the first
            // stream entry in feed order and "False" for the rest.
            var result = new List<string>();
            var client = CreateRestSfClient(tokens);
            var item = client.Items.Get(GetItemUri(tokens, shareFileId)).Execute();
            // All versions of a file share one stream, so the item's StreamID is looked up to list
            // every version.
            var items = client.Items.Stream(GetItemUri(tokens, item.StreamID)).Execute();
            var versionNumber = 1;
            foreach (var version in items.Feed)
            {
                // The date uses an invariant pattern with non-padded hour, minute and second; a
                // missing CreationDate prints the DateTime default.
                result.Add(version.Id + "|" + version.CreationDate.GetValueOrDefault().ToString("M/d/yyyy h:m:s tt", CultureInfo.InvariantCulture) + "|" + version.Id + "|" + (versionNumber == 1).ToString());
                versionNumber++;
            }
            return result;
        }

        /// <summary>
        /// 1. Retrieve an item whose version needs to be set.
        /// 2. Replace (copy and overwrite) the file with the desired file version.
        /// </summary>
        /// <param name="tokens">Accesstokens model</param>
        /// <param name="versionId">Version id</param>
        public void SetShareFileCurrentVersion(AccessTokensModel tokens, string versionId)
        {
            // Makes an older version current by copying that version item into its own parent
            // folder with overwrite turned on.
            var client = CreateRestSfClient(tokens);
            var item = client.Items.Get(GetItemUri(tokens, versionId)).Execute();
            client.Items.Copy(GetItemUri(tokens, item.Id), item.Parent.Id, true).Execute();
        }

        /// <summary>
        /// Throws if the item has no Parent, since Parent.Id is read without a check.
        /// </summary>
        public string GetParentId(AccessTokensModel tokens, string shareFileId)
        {
            var client = CreateRestSfClient(tokens);
            return client.Items.Get(GetItemUri(tokens, shareFileId)).Execute().Parent.Id;
        }

        /// <summary>
        /// Uploads each file in turn into one target folder and collects the new item ids; an empty
        /// data array gives an empty array without any upload.
        /// </summary>
        public string[] UploadFileAngGetItemId(AccessTokensModel tokens, ShareFileDataModel[] data, string folderId)
        {
            var idsOfUploadedFiles = new List<string>();
            var client = CreateRestSfClient(tokens);
            Folder parent;
            // The reserved My Files and Folders id resolves through the parameterless Get, which
            // fetches the account's default item; any other id is fetched by URL.
            if (folderId == ShareFileReservedItemModels.MyFilesAndFolders.Id)
                parent = (Folder)client.Items.Get().Execute();
            else
                parent = (Folder)client.Items.Get(GetItemUri(tokens, folderId)).Execute();
            foreach (var file in data)
            {
                // FileSize is the byte array length, and Parent is the folder's url, so every file
                // lands in the same folder.
                var uploadSpecificationRequest = new UploadSpecificationRequest
                {
                    FileName = file.FileName,
                    FileSize = file.FileData.Length,
                    Parent = parent.url
                };
                UploadResponse uploadResponse = client.GetFileUploader(uploadSpecificationRequest,
                    new PlatformFileStream(file.FileData, file.FileData.Length, file.FileName, null)).Upload();
                // Only the first item of each upload response is kept, one id per file.
                idsOfUploadedFiles.Add(uploadResponse[0].Id);
            }

            return idsOfUploadedFiles.ToArray();
        }

        /// <summary>
        /// Add the folder to the list of subfolders of the parent
        /// </summary>
        /// <param name="tokens">Accesstokens model</param>
        /// <param name="name">Name of the model</param>
        /// <param name="parentId">Parent id, pass top if create on the root level</param>
        public string CreateFolder(AccessTokensModel tokens, string name, string parentId)
        {
            // The children are narrowed server-side to names starting with the requested name,
            // which is enough to detect clashes with the plain name and with its numbered copies.
            var client = CreateRestSfClient(tokens);
            //check whether the specified folder already exists
            var feed = client.Items.GetChildren(
                GetItemUri(tokens, parentId == "top"
                    ? "home"
                    : parentId)).Filter(new StartsWithFilter("Name", name, true)).Execute();
            // Clash handling example: if "Docs" and "Docs (1)" exist, "Docs" fails, "Docs (1)"
            // fails, and "Docs (2)" is created.
            var copyNumber = 1;
            var originalName = name;
            // The comparison is exact and case-sensitive, so names differing only in case count as
            // free here.
            while (feed.Feed.Any(x => x.Name == name))
            {
                name = String.Format("{0} ({1})", originalName, copyNumber);
                copyNumber++;
            }
            // The literal "top" maps to the "home" item alias; any other value is used as an item
            // id.
            return
                client.Items.CreateFolder(
                    GetItemUri(tokens, parentId == "top"
                        ? "home"
                        : parentId), new Folder {Name = name}, false).Execute().Id;
        }

        /// <summary>
        /// The token is rebuilt from only the refresh token, control plane and subdomain, and is
        /// sent to the account's own subdomain URL instead of the root endpoint Authenticate uses.
        /// </summary>
        public AccessTokensModel RefreshAccessToken(AccessTokensModel tokens, string clientId = ClientId, string clientSecret = ClientSecret)
        {
            var service = new OAuthService(new ShareFileClient(GetApiBaseUrl(tokens.Subdomain, tokens.Appcp)),
                clientId, clientSecret);
            var oldToken = new OAuthToken
                           {
                               RefreshToken = tokens.RefreshToken,
                               ApplicationControlPlane = tokens.Appcp,
                               Subdomain = tokens.Subdomain
                           };
            var request = service.GetRefreshOAuthTokenQuery(oldToken);
            var newToken = request.Execute();
            return new AccessTokensModel(newToken);
        }

        /// <summary>
        /// Lists what a folder browser shows for a location; a non-null sharing argument overrides
        /// folderId and returns reserved roots only, with no server call.
        /// </summary>
        public IList<ShareFileItemModel> GetFolderContent(AccessTokensModel tokens, string folderId, string sharing)
        {
            var client = CreateRestSfClient(tokens);
            var files = new List<ShareFileItemModel>();

            if (sharing != null)
            {
                // The "folder" sharing mode offers only My Files and Folders; every other non-null
                // value also offers the file box, which comes first.
                if (sharing == "folder")
                {
                    files.Insert(0, ShareFileReservedItemModels.MyFilesAndFolders);
                    return files;
                }
                files.Insert(0, ShareFileReservedItemModels.FileBox);
                files.Insert(files.Count, ShareFileReservedItemModels.MyFilesAndFolders);
                return files;
            }

            switch (folderId)
            {
                // A null folderId is the top of the browser: four reserved roots in a fixed order.
                case null:
                {
                    files.Insert(0, ShareFileReservedItemModels.FileBox);
                    files.Insert(files.Count, ShareFileReservedItemModels.MyFilesAndFolders);
                    files.Insert(files.Count, ShareFileReservedItemModels.SharedFolders);
                    files.Insert(files.Count, ShareFileReservedItemModels.FavoriteFolders);
                    break;
                }
                // This case matches the literal string, not a reserved model's Id, and lists the
                // user's favorite folders.
                case "FavoriteFolders":
                {
                    var uri = client.Users.GetEntityUriFromId(null);
                    // Favorite folder ids carry a user prefix that GetItemIdWithoutUserId strips,
                    // so they can be used as plain item ids later.
                    files = client.FavoriteFolders.GetByUser(uri).Execute().Feed.Select(x => new ShareFileItemModel
                                                                                             {
                                                                                                 Id = GetItemIdWithoutUserId(x.Id),
                                                                                                 FileName = x.FolderName,
                                                                                                 IsFolder = true,
                                                                                                 Path = x.Path
                                                                                             }).ToList();
                    break;
                }
                default:
                {
                    // Reserved ids skip the server check inside ValidateShareFileFolderAccess;
                    // real ids without access raise the permission error before the listing.
                    ValidateShareFileFolderAccess(tokens, folderId);
                    Folder folder;
                    // Children are fetched in the same request through Expand, and the cast to
                    // Folder throws if the id names a file.
                    if (folderId == ShareFileReservedItemModels.MyFilesAndFolders.Id)
                        folder = (Folder)client.Items.Get().Expand("Children").Execute();
                    else
                        folder = (Folder)client.Items.Get(GetItemUri(tokens, folderId)).Expand("Children").Execute();
                    files = folder.Children.Select(x => new ShareFileItemModel(x)).ToList();
                    break;
                }
            }
            return files;
        }

        /// <summary>
        /// Fetches a folder with its children in one request; the cast throws if the id is not a
        /// folder.
        /// </summary>
        public ShareFileFolderModel GetShareFileFolderWithChildren(AccessTokensModel tokens, string folderId)
        {
            var client = CreateRestSfClient(tokens);
            return new ShareFileFolderModel((Folder)client.Items.Get(GetItemUri(tokens, folderId)).Expand("Children").Execute());
        }

        public long GetShareFileFolderSize(AccessTokensModel tokens, string folderId)
        {
            // Validation runs before the size request so missing access is reported as a
            // permission error.
            ValidateShareFileFolderAccess(tokens, folderId);
            var client = CreateRestSfClient(tokens);
            // A null FileSizeBytes from the server gives 0.
            return client.Items.Get(GetItemUri(tokens, folderId)).Execute().FileSizeBytes ?? default(long);
        }

        /// <summary>
        /// Keeps the text after the first "itemid=", e.g. "u1/itemid=fo9" gives "fo9"; the id must
        /// contain that prefix.
        /// </summary>
        public string GetItemIdWithoutUserId(string id)
        {
            const string prefix = "itemid=";
            return id.Substring(id.IndexOf(prefix, StringComparison.Ordinal) + prefix.Length);
        }

        public ShareFileItemModel GetItem(AccessTokensModel tokens, string itemId)
        {
            // Null or empty ids give null without a server call.
            ShareFileItemModel result = null;
            if (!String.IsNullOrEmpty(itemId))
            {
                var client = CreateRestSfClient(tokens);
                var item = client.Items.Get(GetItemUri(tokens, itemId)).Execute();
                var itemFolder = item as Folder;
                // Folders use the Folder overload of the model constructor so folder-specific data
                // is kept.
                result = itemFolder != null ? new ShareFileItemModel(itemFolder) : new ShareFileItemModel(item);
            }
            return result;
        }

        public ShareFileItemModel GetFolder(AccessTokensModel tokens, string folderId)
        {
            var client = CreateRestSfClient(tokens);
            // Favorite folders are virtual and have no server item, so the reserved model is
            // returned directly.
            if (folderId == ShareFileReservedItemModels.FavoriteFolders.Id) return ShareFileReservedItemModels.FavoriteFolders;
            // The cast throws if the id names a file instead of a folder.
            var folderItem = (Folder)(folderId == ShareFileReservedItemModels.MyFilesAndFolders.Id
                ? client.Items.Get()
                : client.Items.Get(GetItemUri(tokens, folderId))).Execute();
            return folderItem == null ? null : new ShareFileItemModel(folderItem);
        }

        /// <summary>
        /// Streams a file's content into resultStream and returns its metadata, or null if the item
        /// lookup returns null.
        /// </summary>
        public ShareFileItemModel GetFile(AccessTokensModel token, string fileId, Stream resultStream,
            Action<FileImportStatus> onTransferProgress)
        {
            var client = CreateRestSfClient(token);
            var fileItem = client.Items.Get(GetItemUri(token, fileId)).Execute();
            if (fileItem == null) return null;
            var downloader = client.GetFileDownloader(fileItem);
            // The progress handler has to be attached before DownloadTo, because the download runs
            // inside that call; each event is forwarded with the file id as DocId.
            if (onTransferProgress != null)
            {
                downloader.OnTransferProgress += (sender, args) =>
                {
                    onTransferProgress.Invoke(new FileImportStatus
                                              {
                                                  DocId = fileId,
                                                  TotalBytes = args.Progress.TotalBytes,
                                                  TotalTransferredBytes = args.Progress.BytesTransferred
                                              });
                };
            }

            downloader.DownloadTo(resultStream);
            return new ShareFileItemModel(fileItem);
        }

        public void DeleteFiles(AccessTokensModel token, string[] fileIds)
        {
            // Deletes permanently in one bulk request for all ids, not by moving them to the
            // recycle bin.
            CreateRestSfClient(token).Items.BulkDeletePermanently(fileIds).Execute();
        }

        public bool RenameFile(AccessTokensModel token, string fileId, string newFileName)
        {
            var client = CreateRestSfClient(token);
            var uri = GetItemUri(token, fileId);
            var renameFileItem = client.Items.Get(uri).Execute();

            if (renameFileItem != null)
            {
                // Both properties are set to the new name before the update is sent.
                renameFileItem.FileName = newFileName; //because c# sdk can't change names by "Name" property
                renameFileItem.Name = newFileName;
                client.Items.Update(uri, renameFileItem, null, 0, false, true, false, false).Execute();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the breadcrumb models for a navigation path of folder ids, where the last id is
        /// the folder being shown.
        /// </summary>
        public IList<ShareFileItemModel> GetFolders(AccessTokensModel tokens, string[] folderIds)
        {
            var result = new List<ShareFileItemModel>();
            if (folderIds.Count() > 0)
            {
                // Only the deepest id is checked, since the breadcrumbs are derived from it.
                ValidateShareFileFolderAccess(tokens, folderIds.Last());
                if (folderIds.Length == 1 && folderIds[0] == ShareFileReservedItemModels.FavoriteFolders.Id)
                {
                    return new List<ShareFileItemModel> {ShareFileReservedItemModels.FavoriteFolders};
                }
                var client = CreateRestSfClient(tokens);
                // Breadcrumbs cover the ancestors only, so the last item itself is fetched and
                // appended to complete the path.
                var breadcrumbs = client.Items.GetBreadcrumbs(GetItemUri(tokens, folderIds.Last())).Execute();
                var folders = breadcrumbs.Feed.ToList();
                var lastItem = client.Items.Get(GetItemUri(tokens, folderIds.Last())).Execute();
                folders.Add(lastItem);

                var favoriteFolders = false;
                // A path that starts at the virtual favorites root has no server item, so its
                // first id is swapped in the caller's array for the real root the folder sits
                // under: Shared Folders if it appears in the trail, otherwise My Files and
                // Folders.
                if (folderIds[0] == ShareFileReservedItemModels.FavoriteFolders.Id)
                {
                    favoriteFolders = true;
                    if (folders.Contains(folders.Find(x => x.Id == ShareFileReservedItemModels.SharedFolders.Id)))
                    {
                        folderIds[0] = ShareFileReservedItemModels.SharedFolders.Id;
                    }
                    else
                    {
                        folderIds[0] = ShareFileReservedItemModels.MyFilesAndFolders.Id;
                    }
                }

                // Ids not in the server trail are dropped, and the order of folderIds is kept.
                result = folderIds.Where(x => folders.Exists(item => item.Id == x))
                    .Select(x => folders.First(item => item.Id == x))
                    .Select(x => x.Id == ShareFileReservedItemModels.MyFilesAndFolders.Id && !favoriteFolders
                        ? ShareFileReservedItemModels.MyFilesAndFolders
                        : new ShareFileItemModel(x))
                    .ToList();

                // The real root found above is shown as the favorites root again by replacing the
                // first result.
                if (favoriteFolders)
                {
                    result.RemoveAt(0);
                    result.Insert(0, ShareFileReservedItemModels.FavoriteFolders);
                }

            }
            return result;
        }

        /// <summary>
        /// Checks access by fetching the item; reserved ids are never sent to the server.
        /// </summary>
        public void ValidateShareFileFolderAccess(AccessTokensModel tokens, string shareFileFolderId)
        {
            try
            {
                if (IsNeedValidation(shareFileFolderId))
                {
                    var client = CreateRestSfClient(tokens);
                    client.Items.Get(GetItemUri(tokens, shareFileFolderId)).Execute();
                }
            }
            catch (Exception ex)
            {
                // The server's "Item not found" message is turned into a permission error with the
                // original as inner exception; any other failure is rethrown unchanged.
                if (ex.Message.Contains("Item not found"))
                {
                    throw new Exception("You don't have permission to access this ShareFile item.", ex);
                }
                throw;
            }
        }

        private bool IsNeedValidation(string shareFileFolderId)
        {
            // Reads every public static field of ShareFileReservedItemModels by reflection and
            // casts it to ShareFileItemModel, so each such field must hold that type; an id
            // matching any reserved Id needs no validation.
            return !typeof(ShareFileReservedItemModels).GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public).Any(f => ((ShareFileItemModel)f.GetValue(null)).Id == shareFileFolderId);
        }

        private Uri GetItemUri(AccessTokensModel tokens, string itemId)
        {
            return new Uri(GetItemUrl(tokens, itemId));
        }

        private string GetItemUrl(AccessTokensModel tokens, string itemId)
        {
            var baseUrl = GetApiBaseUrl(tokens.Subdomain, tokens.Appcp);
            return String.Format("{0}/sf/v3/Items({1})", baseUrl, itemId);
        }

        private static void PerformCreateEmailShareRequest(AccessTokensModel tokens, string message, string subject, IEnumerable<string> recipients, int maxDownloads, bool requireUserInfo, bool notify, int expiration, string[] itemIds)
        {
            // With no item ids there is nothing to share, so no request is made.
            if (itemIds == null || !itemIds.Any()) return;
            var client = CreateRestSfClient(tokens);
            var options = new ShareSendParams
            {
                Subject = subject,
                Body = message,
                CcSender = false,
                Emails = recipients,
                ExpirationDays = expiration,
                IsViewOnly = false,
                Items = itemIds,
                MaxDownloads = maxDownloads,
                NotifyOnDownload = notify,
                RequireLogin = false,
                RequireUserInfo = requireUserInfo,
                SendAnon = false,
                UsesStreamIDs = false
            };

            client.Shares.CreateSend(options).Execute();
        }

        /// <summary>
        /// Returns the created share's absolute link, or an empty string when there are no ids.
        /// </summary>
        private static string PerformCreateLinkShareRequestAndGetLink(AccessTokensModel tokens, int maxDownloads, bool requireUserInfo, bool notify, int expiration, string[] itemIds)
        {
            if (itemIds == null || !itemIds.Any()) return string.Empty;
            var client = CreateRestSfClient(tokens);
            var share = new Share
            {
                ExpirationDate = DateTime.Now.AddDays(expiration),
                IsViewOnly = false,
                Items = (from itemId in itemIds select new Item { Id = itemId }).ToArray(),
                MaxDownloads = maxDownloads,
                RequireLogin = false,
                RequireUserInfo = requireUserInfo,
                UsesStreamIDs = false,
                Settings = new ShareSettings { NotifyOnUse = notify }
            };

            var uri = client.Shares.Create(share, false).Execute().Uri;
            return uri.AbsoluteUri;
        }

        /// <summary>
        /// Every API call in this class gets a new client from here, authorized with the token's
        /// access token.
        /// </summary>
        private static ShareFileClient CreateRestSfClient(AccessTokensModel tokens)
        {
            var client = new ShareFileClient(GetRestBaseUrl(tokens.Subdomain));
            var oauthToken = new OAuthToken
            {
                AccessToken = tokens.AccessToken,
                ApiControlPlane = tokens.Appcp,
                ApplicationControlPlane = tokens.Appcp,
                Subdomain = tokens.Subdomain
            };

            client.AddOAuthCredentials(oauthToken);
            // The base URI is replaced by the URI the token reports, so requests go to the
            // account's own API host instead of the constructor URL.
            client.BaseUri = oauthToken.GetUri();

            return client;
        }

        /// <summary>
        /// Combines subdomain and control plane into the account host used for item URLs and token
        /// refresh.
        /// </summary>
        private static string GetApiBaseUrl(string subdomain, string appcp)
        {
            return String.Format("https://{0}.{1}", subdomain, appcp);
        }

        private static string GetRestBaseUrl(string subdomain)
        {
            // Used only as the starting base URL of a new client, before CreateRestSfClient
            // replaces it.
            return String.Format("https://{0}.sf-api.com", subdomain);
        }
    }
}
