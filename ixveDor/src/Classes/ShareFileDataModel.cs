/*
 * Pairs a file name with a stream of its content; nothing here disposes the stream.
 */
namespace ixveDor.Classes
{
	using System.IO;

	public class ShareFileDataModel
	{
		public string FileName { get; set; }
		public Stream FileData { get; set; }
	}
}
