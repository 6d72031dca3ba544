/*
 * Holds a simplified ShareFile file or folder, copied from an API Item, with a child collection
 * for building a tree. A fixed set of top-level entries is also kept as shared static instances.
 */
namespace ixveDor.Classes
{
	using System;
	using System.Collections.ObjectModel;

	/// <summary>
	/// This is just a basic representation of a ShareFile file or folder
	/// </summary>
	public class ShareFileItemModel
	{
		public string Id { get; set; }

		public string FileName { get; set; }

		public string Path { get; set; }

		public bool IsFolder { get; set; }

		public DateTime? CreationDate { get; set; }

		public Int64? SizeInBytes { get; set; }

		/// <summary>
		/// DocId is not filled by the Item constructor and stays zero unless set elsewhere.
		/// </summary>
		public Int64 DocId { get; set; }

		/// <summary>
		/// Each instance starts with its own empty ObservableCollection, which raises change
		/// notifications as children are added or removed.
		/// </summary>
		public ObservableCollection<ShareFileItemModel> Children = new ObservableCollection<ShareFileItemModel>();

		public ShareFileItemModel()
		{
		}

		public ShareFileItemModel(ShareFile.Api.Models.Item shareFileItem)
		{
			this.Id = shareFileItem.Id;
			this.FileName = shareFileItem.FileName;
			this.Path = shareFileItem.Path;
			// Folder status comes from the runtime type of the Item, not from any flag on it.
			this.IsFolder = shareFileItem is ShareFile.Api.Models.Folder;
			this.CreationDate = shareFileItem.CreationDate;
			this.SizeInBytes = shareFileItem.FileSizeBytes;
		}
	}

	/// <summary>
	/// These are ShareFile items that represent top-level, reserved items.
	/// </summary>
	public static class ShareFileReservedItemModels
	{
		/// <summary>
		/// Readonly fixes only the reference, so properties and Children of these shared instances
		/// stay mutable and changes are seen by every user; each has Id equal to Path.
		/// </summary>
		public readonly static ShareFileItemModel MyFilesAndFolders = new ShareFileItemModel() { Id = "top", FileName = "My Files & Folders", IsFolder = true, Path = "top" };
		public readonly static ShareFileItemModel FileBox = new ShareFileItemModel() { Id = "box", FileName = "File Box", IsFolder = true, Path = "box" };
		public readonly static ShareFileItemModel FavoriteFolders = new ShareFileItemModel() { Id = "FavoriteFolders", FileName = "Favorite Folders", IsFolder = true, Path = "FavoriteFolders" };
		public readonly static ShareFileItemModel SharedFolders = new ShareFileItemModel() { Id = "allshared", FileName = "Shared Folders", IsFolder = true, Path = "allshared" };
		public readonly static ShareFileItemModel Connectors = new ShareFileItemModel() { Id = "connectors", FileName = "Connectors", IsFolder = true, Path = "connectors" };
	}
}
