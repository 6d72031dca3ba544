/*
 * Static helpers over the Utopia node API that fill SdFolder objects with their child files, look
 * up or create a legacy folder mapping id, and collect drawer nodes. The drawer search walks three
 * levels through one shared batch list. Workspaces are added to the batch first. The non-file
 * children of that batch become cabinets and are appended to it. A final children call over the
 * whole batch then yields the drawers. If no cabinets come back, one is created under the
 * account's workspace.
 */
using System.Collections.Generic;
using System.Linq;

using efcCore.Classes.Util.SecureDrawer;

using draleRio.Utils.Utopia.Extensions;

using jalriZa.API.Utopia.Controllers;
using jalriZa.API.Utopia.DataClasses;
using jalriZa.API.Utopia.Enums;

namespace jalriZa.API.Utopia.Logic
{
	public static class NodeLogic
	{
		#region Public Methods

		/// <summary>
		/// populate the SdFolder's sdFiles
		/// </summary>
		public static void PopulateWithFiles(List<SdFolder> folders, UtopiaTokenCredentials utCreds)
		{
			// Each folder is filled on its own, and the single-folder overload skips null entries.
			foreach (var folder in folders)
			{
				PopulateWithFiles(folder, utCreds);
			}
		}

		public static void PopulateWithFiles(SdFolder folder, UtopiaTokenCredentials utCreds)
		{
			if (folder == null)
			{
				return;
			}

			// Resetting the list means a repeat call replaces the earlier files instead of
			// appending duplicates.
			folder.sdFiles = new List<SdFile>();

			// add the child files
			PopulateWithChildFiles(folder, utCreds);

			// poplate the folder info
			PoplateFileInfo(folder);
		}

		public static string GetMappingIdentifier(UtopiaTokenCredentials utCreds, int nodeId)
		{
			// Returns the stored mapping id for the node; if the server has none (404 Not Found), a
			// new GUID is created and stored.
			string mapId = string.Empty;

			try
			{
				mapId = LegacyFolderMappingController.GetMapping(utCreds.AccessToken, nodeId);
			}
			catch (System.Net.WebException e) when ((e.Response as System.Net.HttpWebResponse)?.StatusCode == System.Net.HttpStatusCode.NotFound)
			{
				// Only a missing mapping lands here; any other lookup error surfaces rather than
				// creating a second mapping.
				mapId = System.Guid.NewGuid().ToString();
				LegacyFolderMappingController.AddMapping(utCreds.AccessToken, nodeId, mapId);
			}
			return mapId;
		}

		#endregion Public Methods

		#region Private Methods

		/// <summary>
		/// Stamps every collected file with the folder's id and name; it must run after
		/// PopulateWithChildFiles, because files added later would not carry them.
		/// </summary>
		private static void PoplateFileInfo(SdFolder folder)
		{
			folder.sdFiles.ForEach(x =>
			{
				x.folderID = folder.id;
				x.folderName = folder.name;
			});
		}

		private static void PopulateWithChildFiles(SdFolder folder, UtopiaTokenCredentials utCreds)
		{
			// Fetches the folder's direct children in one call and keeps only file nodes,
			// converted to SdFile; subfolders are not descended into.
			NodeController.GetNodes(utCreds.AccessToken, folder.id).ForEach(child =>
			{
				if (child.IsFile())
				{
					folder.sdFiles.Add(child.ToSdFile());
				}
			});
		}

		#endregion Private Methods

		#region Get Drawers

		/// <summary>
		/// gets the parents in the batch id 0 for each workspace
		/// </summary>
		/// <returns>list of parents or null</returns>
		public static List<Node> GetDrawerNodes(UtopiaTokenCredentials utCreds)
		{
			var results = new List<Node>();

			List<Node> workspaces = new List<Node>();
			List<Node> cabinets = new List<Node>();
			List<Node> drawers = new List<Node>();

			List<BatchItem<Node>> batches = new List<BatchItem<Node>>();

			// Order matters: workspaces must be in the batch before GetCabinetNodes queries it,
			// and cabinets must be appended before the drawer query below.
			workspaces = GetWorkspaceNodes(utCreds, batches);
			cabinets = GetCabinetNodes(utCreds, workspaces, batches);
			// This query runs over workspaces and cabinets together. For example, with workspace W
			// and cabinet C the batch is [W, C], and the result holds C (as W's child) alongside
			// C's children, so C can appear in both lists before the GetDistinct call.
			drawers = NodeBatchController.GetChildren(utCreds.AccessToken, batches).Where(x => !x.IsFile()).ToList();

			// Combine all the drawers together
			CompileResults(results, cabinets, drawers);

			return results.GetDistinct(); ;
		}

		public static List<Node> GetCabinetNodes(UtopiaTokenCredentials utCreds, List<Node> workspaces, List<BatchItem<Node>> batch)
		{
			var cabinets = GetCabinets(utCreds, workspaces, batch);
			// Appending in place is what lets the caller's next batch query include the cabinets.
			batch.AddRange(cabinets.Select(x => new BatchItem<Node>() { BatchObject = x }).ToList());
			return cabinets;
		}

		public static List<Node> GetWorkspaceNodes(UtopiaTokenCredentials utCreds, List<BatchItem<Node>> batch)
		{
			var workspaces = NodeController.GetWorkspaces(utCreds.AccessToken);
			batch.AddRange(workspaces.Select(x => new BatchItem<Node>() { BatchObject = x }).ToList());
			return workspaces;
		}

		#region Helper Functions

		private static List<Node> GetCabinets(UtopiaTokenCredentials utCreds, List<Node> workspaces, List<BatchItem<Node>> batch)
		{
			// At this point the batch holds only workspaces, so the non-file children returned are
			// treated as cabinets.
			var cabinetNodes = NodeBatchController.GetChildren(utCreds.AccessToken, batch).Where(x => !x.IsFile()).ToList();
			if (cabinetNodes.Count() == 0)
			{
				// When no cabinets are found, one named SecureDrawer is created under the
				// workspace belonging to the credentials' account.
				cabinetNodes.Add(CreateCabinet(workspaces, utCreds));
			}
			return cabinetNodes;
		}

		/// <summary>
		/// When the account has no workspaces, creates one named sybeLix and a cabinet under it;
		/// the cabinet is not added to the returned list.
		/// </summary>
		private static List<Node> GetWorkSpaces(UtopiaTokenCredentials utCreds)
		{
			var parents = NodeController.GetWorkspaces(utCreds.AccessToken);
			if (parents.Count() == 0)
			{
				parents.Add(NodeController.CreateWorkspace(utCreds.AccessToken, "sybeLix"));
				CreateCabinet(parents, utCreds);
				return parents;
			}
			return parents;
		}

		private static Node CreateCabinet(List<Node> workspaces, UtopiaTokenCredentials utCreds)
		{
			// Single throws unless exactly one workspace has the credentials' AccountID, so zero
			// or several matches stop cabinet creation.
			long parentId = workspaces.Single(x => x.AccountID == utCreds.AccountID).Id;
			return CreateNode(utCreds, parentId, NodeEnum.Cabinet, "SecureDrawer");
		}

		private static void CompileResults(List<Node> results, List<Node> cabinets, List<Node> drawers)
		{
			// Only nodes that pass IsDrawer are kept from either list.
			results.AddRange(cabinets.Where(x => x.IsDrawer()));
			results.AddRange(drawers.Where(x => x.IsDrawer()));
		}

		public static Node CreateNode(UtopiaTokenCredentials utCreds, long? parentId, NodeEnum nodeType, string name)
		{
			var node = new Node()
			{
				ParentID = parentId,
				Name = name,
				SystemType = nodeType
			};

			// The result is whatever NodeController.Create returns for the node built above.
			return NodeController.Create(utCreds.AccessToken, node);
		}

		#endregion Helper Functions

		#endregion Get Drawers
	}
}
