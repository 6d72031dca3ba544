/*
 * Static entry points that turn an auth token into drawer-style folder, file and permission
 * objects. Each method first swaps the token for refreshed credentials through TokenManager, then
 * calls the node controllers or logic classes with the access token and converts the returned
 * nodes with the NodeExt extensions. Downloads use an "id:uploadIdentifier" string that
 * DownloadFileOpen builds and that DownloadFileStream and GetDownloadFileSize split again.
 * GetDrawers links each drawer to its cabinet and that cabinet to its workspace.
 */
using efcCore.Classes.Util.SecureDrawer;

namespace jalriZa.API.Utopia.UtopiaSDInterface
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Net;
	using draleRio.Utils.Utopia.Extensions;
	using DataClasses;
	using Logic;

	public static class UtopiaToSDObject
	{
		public static SdFolderPermission GetAccountPermission(string authToken)
		{
			var credentials = TokenManager.RetrieveUpdatedCredentials(authToken);
			var workspaces = Controllers.NodeController.GetWorkspaces(credentials.AccessToken);

			// With no workspaces at all there is nothing to match against, so no permission is
			// returned.
			if (workspaces == null || workspaces.Count == 0) {
				return null;
			}

			// FirstOrDefault may return null when no workspace has the caller's AccountID; then no
			// permission (null) is returned.
			return workspaces.FirstOrDefault(x => x.AccountID == credentials.AccountID)?.Permission.ToSdFolderPermission();
		}
		
		public static SdFolder GetFolder(string authToken, int NodeId)
		{
			var credentials = TokenManager.RetrieveUpdatedCredentials(authToken);
			var utNode = Controllers.NodeController.GetNode(credentials.AccessToken, NodeId);

			// A missing node is an error here, while GetFolderByMappingIdentifier passes the node
			// straight to ToSdFolder without this check.
			if (utNode == null) {
				throw new Exception(string.Format("Exception: Node was null. Looking for id: {0}.", NodeId));
			}

			var sdFolder = utNode.ToSdFolder();
			NodeLogic.PopulateWithFiles(sdFolder, credentials);

			return sdFolder;
		}

		public static SdFolder GetFolderByMappingIdentifier(string authToken, string id)
		{
			var credentials = TokenManager.RetrieveUpdatedCredentials(authToken);
			long nodeId = 0;

			// The mapping identifier is resolved to a node id first; that id is then used like any
			// other node id.
			nodeId = Controllers.LegacyFolderMappingController.GetMapping(credentials.AccessToken, id);

			var sdFolder = Controllers.NodeController.GetNode(credentials.AccessToken, nodeId).ToSdFolder();
			NodeLogic.PopulateWithFiles(sdFolder, credentials);

			return sdFolder;
		}

		public static List<SdFolder> GetDrawers(string authToken)
		{
			var credentials = TokenManager.RetrieveUpdatedCredentials(authToken);
			var sdFolders = new List<SdFolder>();
			// One batch list is handed to the workspace and cabinet lookups, then the drawer nodes
			// are appended to it, and the whole list goes to GetChildren in a single batch call.
			var batchNodes = new List<BatchItem<Node>>();
			var workspaceNodes = NodeLogic.GetWorkspaceNodes(credentials, batchNodes);
			var cabinetNodes = NodeLogic.GetCabinetNodes(credentials, workspaceNodes, batchNodes);
			var drawerNodes = NodeLogic.GetDrawerNodes(credentials);

			// With no drawers the empty list is returned and the batch call is skipped.
			if (drawerNodes.Count() == 0) {
				// no drawers
				return sdFolders;
			}

			sdFolders.AddRange(drawerNodes.Select(x => x.ToSdFolder()));
			
			batchNodes.AddRange(drawerNodes.Select(x => x.ToNodeBatchItem()).ToList());
			// Only file children are kept; each is later matched to its folder by ParentID.
			var files = Controllers.NodeBatchController.GetChildren(credentials.AccessToken, batchNodes).Where(x => x.IsFile()).ToList();

			sdFolders.ForEach(folder =>
			{
				folder.sdFiles = files.Where(x => x.ParentID.Equals(folder.id)).Select(x => x.ToSdFile()).ToList();
				folder.sdFiles.ForEach(file =>
				{
					file.folderID = folder.id;
					file.folderName = folder.name;
				});
			});

			// ToSdFolder returns null for a null node, so a drawer whose parentid matches no
			// cabinet gets a null parent and is dropped by the loop below.
			sdFolders.ForEach(item => item.parent = cabinetNodes.Where(cabinet => cabinet.Id == item.parentid.Value).FirstOrDefault().ToSdFolder());
			foreach (var result in sdFolders.Where(result => result.parent == null).ToList()) {
				sdFolders.Remove(result);
			}

			// Each remaining drawer's cabinet gets its workspace as parent, found by the cabinet's
			// parentid.
			sdFolders.ForEach(item => item.parent.parent = workspaceNodes.Where(workspace => workspace.Id == item.parent.parentid.Value).FirstOrDefault().ToSdFolder());

			return sdFolders;
		}

		public static List<SdFolder> GetFolders(string authToken, int parentID)
		{
			// get the child folders of the parent drawer,
			// add the parent itself and fill all of them with their files

			var credentials = TokenManager.RetrieveUpdatedCredentials(authToken);
			// File nodes are filtered out so only child folders are converted.
			var sdFolders = Controllers.NodeController.GetNodes(credentials.AccessToken, parentID).Where(x => !x.IsFile()).Select(x => x.ToSdFolder()).ToList();

			sdFolders.Add(Controllers.NodeController.GetNode(credentials.AccessToken, parentID).ToSdFolder());

			NodeLogic.PopulateWithFiles(sdFolders, credentials);

			sdFolders.Single(x => x.id == parentID).id = parentID;

			return sdFolders;
		}

		public static SdFile CreateFile(string authToken, SdFileUpload fileUploadObject)
		{
			var credentials = TokenManager.RetrieveUpdatedCredentials(authToken);
			// The file node is created first because the comment, expiration and password steps
			// all attach to it.
			var node = FileLogic.CreateFile(fileUploadObject, credentials);

			FileLogic.CreateComment(fileUploadObject, node, credentials);
			FileLogic.CreateExpiration(fileUploadObject, node, credentials);
			FileLogic.SetPassword(fileUploadObject, node, credentials);

			// The accessToken overload reads the node's comments, so a comment added above appears
			// in the returned note.
			return node.ToSdFile(credentials.AccessToken);
		}

		public static string GetFolderMappingIdentifier(string authToken, int folderId)
		{
			var credentials = TokenManager.RetrieveUpdatedCredentials(authToken);
			return NodeLogic.GetMappingIdentifier(credentials, folderId);
		}
		
		public static bool UploadFileCancel(string authToken, int SdFileID)
		{
			return true;
		}

		public static string DownloadFileOpen(string authToken, int fileID)
		{
			var credentials = TokenManager.RetrieveUpdatedCredentials(authToken);
			var node = Controllers.NodeController.GetNode(credentials.AccessToken, fileID);

			// Builds the download identifier; node 42 with upload identifier "abc" gives "42:abc".
			return string.Format("{0}:{1}", node.Id, node.FileInfo.UploadIdentifier);
		}

		public static bool UploadFileStream(string authToken, Stream uploadStream, 
			int fileID, long fileLength, string password, string fileUniqueId)
		{
			var tokenCreds = TokenManager.RetrieveUpdatedCredentials(authToken);
			
			var file = Controllers.NodeController.GetNode(tokenCreds.AccessToken, fileID); 
			
			var success = true;

			try
			{
				// Any exception from the upload is reported as false rather than thrown.
				success = FileLogic.Upload(tokenCreds, uploadStream, file, fileUniqueId);
			}
			catch
			{
				success = false;
			}
			finally
			{
				// The stream is closed whether or not the upload succeeded, so callers must not
				// use it afterwards.
				if(uploadStream != null)
				{
					uploadStream.Close();
					uploadStream.Dispose();
				}
			}

			return success;
		}

		public static HttpWebResponse DownloadFileStream(string authToken, string downloadId)
		{
			var tokenCreds = TokenManager.RetrieveUpdatedCredentials(authToken);
			var parts = downloadId.Split(':');
			// The part before the colon is the node id and the part after it is the upload
			// identifier, as built by DownloadFileOpen.
			var id = Convert.ToInt64(parts[0]); 
			var uploadId = parts[1];

			return Controllers.FileDownloadController.Download(tokenCreds.AccessToken, id, uploadId);
		}

		public static long GetDownloadFileSize(string authToken, string downloadId)
		{
			var tokenCredentials = TokenManager.RetrieveUpdatedCredentials(authToken);
			// Only the node id part of the identifier is needed to read the stored size.
			var id = Convert.ToInt64(downloadId.Split(':')[0]);

			return Controllers.NodeController.GetNode(tokenCredentials.AccessToken, id).FileInfo.SizeInBytes;
		}

		public static bool DownloadFileClose(string authToken, string downloadId)
		{
			var tokenCredentials = TokenManager.RetrieveUpdatedCredentials(authToken);

			// The result depends only on whether credentials could be retrieved.
			if (tokenCredentials == null) {
				return false;
			}

			return true;
		}
	}
}
