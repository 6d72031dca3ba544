// Stand-in for the ShareFile .NET SDK models, written for this project (not the vendor's code):
// only the members part 002 uses, filled by the in-process service stand-in (Service.cs).
using System;
using System.Collections.Generic;

namespace ShareFile.Api.Models
{
    public class Item
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string FileName { get; set; }
        /// <summary>The ids of the folders above the item, as "/fo000001/fo000004".</summary>
        public string Path { get; set; }
        public DateTime? CreationDate { get; set; }
        public long? FileSizeBytes { get; set; }
        /// <summary>The id shared by all versions of a file.</summary>
        public string StreamID { get; set; }
        public Folder Parent { get; set; }
        public Uri url { get; set; }
    }

    public class Folder : Item
    {
        /// <summary>Filled only when the query expands "Children".</summary>
        public IEnumerable<Item> Children { get; set; }
    }

    public class ODataFeed<T>
    {
        public IEnumerable<T> Feed { get; set; }
    }

    public class FavoriteFolder
    {
        /// <summary>"userid=...,itemid=..."</summary>
        public string Id { get; set; }
        public string FolderName { get; set; }
        public string Path { get; set; }
    }

    public enum ShareType { Send, Request }

    public class ShareSettings
    {
        public bool NotifyOnUse { get; set; }
    }

    public class Share
    {
        public DateTime? ExpirationDate { get; set; }
        public bool IsViewOnly { get; set; }
        public int MaxDownloads { get; set; }
        public bool RequireLogin { get; set; }
        public bool RequireUserInfo { get; set; }
        public bool UsesStreamIDs { get; set; }
        public ShareType ShareType { get; set; }
        public Folder Parent { get; set; }
        public IEnumerable<Item> Items { get; set; }
        public ShareSettings Settings { get; set; }
        /// <summary>The link, set by the service.</summary>
        public Uri Uri { get; set; }
    }

    public class ShareSendParams
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public bool CcSender { get; set; }
        public IEnumerable<string> Emails { get; set; }
        public int ExpirationDays { get; set; }
        public bool IsViewOnly { get; set; }
        public IEnumerable<string> Items { get; set; }
        public int MaxDownloads { get; set; }
        public bool NotifyOnDownload { get; set; }
        public bool RequireLogin { get; set; }
        public bool RequireUserInfo { get; set; }
        public bool SendAnon { get; set; }
        public bool UsesStreamIDs { get; set; }
    }

    public class ShareRequestParams
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public bool CcSender { get; set; }
        public IEnumerable<string> Emails { get; set; }
        public int ExpirationDays { get; set; }
        public bool IsViewOnly { get; set; }
        public bool NotifyOnUpload { get; set; }
        public bool RequireLogin { get; set; }
        public string FolderId { get; set; }
    }

    public class SearchQuery
    {
        public Query Query { get; set; }
        public QueryPaging Paging { get; set; }
    }

    public class Query
    {
        public string SearchQuery { get; set; }
        public bool ItemNameOnly { get; set; }
        /// <summary>Sent along; the service searches all the user can see.</summary>
        public IEnumerable<string> ParentID { get; set; }
    }

    public class QueryPaging
    {
        public int Count { get; set; }
    }

    public class AdvancedSearchResults
    {
        public IEnumerable<SearchResult> Results { get; set; }
    }

    public class SearchResult
    {
        public string ItemID { get; set; }
        public string FileName { get; set; }
        public string ParentID { get; set; }
        /// <summary>"folder" or "file".</summary>
        public string ItemType { get; set; }
        public string ParentSemanticPath { get; set; }
        /// <summary>The ids of the folders above the item, as in Item.Path.</summary>
        public string Path { get; set; }
    }

    public class UploadSpecificationRequest
    {
        public string FileName { get; set; }
        public long FileSize { get; set; }
        /// <summary>The url of the folder to upload into.</summary>
        public Uri Parent { get; set; }
    }
}
