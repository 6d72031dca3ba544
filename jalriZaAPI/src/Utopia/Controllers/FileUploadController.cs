/*
 * Drives file uploads against api/FileUpload. Create posts a list of upload requests and returns
 * per-file responses, the PUT calls resize an upload, send chunk bytes or mark it complete, and
 * Delete removes one. Every request carries the caller's cookie through GetRequest, and identifier
 * strings are URL-escaped before they go into the query string.
 */
using System.Collections.Generic;
using System.Net;

using jalriZa.API.APIUtils;
using jalriZa.API.Utopia.DataClasses;

namespace jalriZa.API.Utopia.Controllers
{
   public class FileUploadController : UtopiaBaseController
   {
      public static void Delete(string cookie, long id, string fileIdentifier)
      {
         const string method = "DELETE";

         // fileIdentifier is escaped before being placed in the query.
         ControllerBase.SendAndReceive(GetRequest(string.Format("FileUpload?id={0}&fileIdentifier={1}", id, System.Uri.EscapeDataString(fileIdentifier)), cookie, method));
      }

      public static List<UploadFileResponse> Create(string cookie, List<UploadRequest> uploadRequests)
      {
         const string method = "POST";
         
         // The whole list goes in one POST body, and the reply is read as a list of
         // UploadFileResponse.
         return ControllerBase.SendAndReceive<List<UploadFileResponse>>(GetRequest(string.Format("FileUpload"), cookie, method), uploadRequests);
      }
      
      public static void ResizeFile(string cookie, long id, string uploadIdentifier, long size)
      {
         const string method = "PUT";

         ControllerBase.SendAndReceive(GetRequest(string.Format("FileUpload?id={0}&uploadIdentifier={1}&size={2}", id, System.Uri.EscapeDataString(uploadIdentifier), size), cookie, method));
      }

      public static void UploadChunk(string cookie, byte[] data, long id, string uploadIdentifier, long index)
      {
         const string method = "PUT";

         // The chunk bytes go as the raw body through SendData rather than as JSON. String.Format
         // writes the flag as "False", so id 7, identifier "a b" and index 3 give
         // FileUpload?id=7&uploadIdentifier=a%20b&index=3&complete=False.
         ControllerBase.SendData(GetRequest(string.Format("FileUpload?id={0}&uploadIdentifier={1}&index={2}&complete={3}", id, System.Uri.EscapeDataString(uploadIdentifier), index, false), cookie, method), data);
      }

      public static void UploadChunkComplete(string cookie, long id, string uploadIdentifier)
      {
         const string method = "PUT";

         // With no index given, -1 is sent in its place, so the query ends with
         // index=-1&complete=True.
         ControllerBase.SendAndReceive(GetRequest(string.Format("FileUpload?id={0}&uploadIdentifier={1}&index={2}&complete={3}", id, System.Uri.EscapeDataString(uploadIdentifier), -1, true), cookie, method));
      }

      /// <summary>
      /// Same completion call, but with the caller's index in place of -1.
      /// </summary>
      public static void UploadChunkComplete(string cookie, long id, string uploadIdentifier, long index)
      {
         const string method = "PUT";

         ControllerBase.SendAndReceive(GetRequest(string.Format("FileUpload?id={0}&uploadIdentifier={1}&index={2}&complete={3}", id, System.Uri.EscapeDataString(uploadIdentifier), index, true), cookie, method));
      }

      public static HttpWebRequest GetRequest(string apiMethod, string cookie, string method = "POST")
      {
         UtopiaBaseController.InitURL();

         var request = ControllerBase.GenerateWebRequest("api/" + apiMethod, method);
         request.ContentType = "application/json";
         UtopiaBaseController.AddCookie(request, cookie);

         return request;
      }
   }
}
