/*
 * Flat record of one search hit: ids, name, parent, both paths and folder flag.
 */
namespace ixveDor.Classes
{
	public class ShareFileSearchModel
	{
		public string Id { get; set; }
		public string FileName { get; set; }
		public string ParentId { get; set; }
		public string IdPath { get; set; }
		public string SemanticPath { get; set; }
		public bool IsFolder { get; set; }
	}
}
