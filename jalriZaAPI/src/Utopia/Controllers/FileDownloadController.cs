using System.Net;

using jalriZa.API.APIUtils;

namespace jalriZa.API.Utopia.Controllers
{
   /// <summary>
   /// Download returns the raw response so the caller can stream the file body.
   /// </summary>
   public class FileDownloadController : UtopiaBaseController
   {    
      public static HttpWebResponse Download(string accessToken, long id, string fileIdentifier)
      {
         const string method = "GET";
         // The access token goes in the query string, escaped like the file identifier. The cookie
         // parameter is ignored by GetRequest.
         var request = GetRequest(string.Format("FileDownload?accessToken={0}&id={1}&fileIdentifier={2}", System.Uri.EscapeDataString(accessToken), id, System.Uri.EscapeDataString(fileIdentifier)), accessToken, method);
         // The caller must dispose the returned response. A failed HTTP status throws
         // WebException.
         return request.GetResponse() as HttpWebResponse;
      }

      public static HttpWebRequest GetRequest(string apiMethod, string cookie, string method = "POST")
      {
         UtopiaBaseController.InitURL();

         var request = ControllerBase.GenerateWebRequest("api/" + apiMethod, method);
         request.ContentType = "application/json";
         
         return request;
      }
   }
}
