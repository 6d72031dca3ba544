/*
 * Extensions that classify nodes by SystemType and convert them into SdFolder, SdFile and batch
 * items. The Sd converters return null for a null node, so callers can chain them after lookups
 * that may find nothing. The accessToken overload of ToSdFile builds on the plain one and adds the
 * node's comments as a note.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using efcCore.Classes.Util.SecureDrawer;
using jalriZa.API.Utopia.DataClasses;
using jalriZa.API.Utopia.Enums;

namespace draleRio.Utils.Utopia.Extensions
{
    using jalriZa.API.Utopia.Controllers;

    /*
     * [PATTERN]
     * which values in node.cs entity are required to
     * create an object of a specific node type?
     *
     * pattern analysis implies:
     * select specific values based on node type
     *
     * conversion strategy:
     * - check node type and call corresponding conversion method of specific node type
     */
    public static class NodeExt
	{
		public static bool IsCabinet(this Node node)
		{
			return node.SystemType == NodeEnum.Cabinet;
		}

		public static bool IsDrawer(this Node node)
		{
			return node.SystemType == NodeEnum.Drawer;
		}

		public static bool IsFile(this Node node)
		{
			return node.SystemType == NodeEnum.File;
		}

		public static SdFolder ToSdFolder(this Node node)
		{
			if (node == null) {
				return null;
			}

			// Node ids are narrowed to int, and a null ParentID stays null instead of becoming 0.
			return new SdFolder
			{
				id = (int) node.Id,
				isDrawer = node.IsDrawer(),
				name = node.Name,
				parentid = node.ParentID == null ? (int?) null : (int) node.ParentID
			};
		}

		public static SdFile ToSdFile(this Node node)
		{
			if (node == null) {
				return null;
			}
			long size = node.Size;
			DateTime uploaded = node.CreatedOn;
			
			// When file info is present, its size and creation time replace the node's own Size
			// and CreatedOn.
			if (node.FileInfo != null) {
				size = node.FileInfo.SizeInBytes;
				uploaded = node.FileInfo.Createdon;
			}

			return new SdFile
			{
				id = (int) node.Id,
				name = node.Name,
				uploaded = uploaded,
				size = size
			};
		}

		public static SdFile ToSdFile(this Node node, string accessToken)
		{
			if (node == null) {
				return null;
			}

			// get node comments (notes)
			var file = node.ToSdFile();
			var sb = new StringBuilder();
			// Each comment's text goes on its own line, and a node without comments gets an empty
			// note.
			NodeCommentController.GetComments(accessToken, node.Id).ForEach(comment => sb.AppendLine(comment.Text));
			
			file.note = sb.ToString();

			return file;
		} 

		public static BatchItem<Node> ToNodeBatchItem(this Node node)
		{
			return new BatchItem<Node>
			{
				BatchObject = node
			};
		}

		public static BatchItem<Node> ToBatchNodeItem(this Node node, string clientIdentifier)
		{
			return new BatchItem<Node>
			{
				BatchObject = node,
				ClientIdentifier = clientIdentifier
			};
		}

		/// <summary>
		/// Keeps the first node seen for each Id in input order; ids 3, 5, 3 give 3, 5.
		/// </summary>
		public static List<Node> GetDistinct(this List<Node> nodes)
		{
			List<Node> distinctNodes = new List<Node>();

			nodes.ForEach(node =>
			{
				if (distinctNodes.FirstOrDefault(x => x.Id == node.Id) == null)
					distinctNodes.Add(node);
			});

			return distinctNodes;
		}
	}
}
