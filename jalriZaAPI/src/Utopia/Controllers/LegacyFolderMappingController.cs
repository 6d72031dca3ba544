/*
 * Maps between node ids and identifier strings through api/LegacyFolderMapping. AddMapping stores
 * a pair with PUT, and the two GetMapping overloads look up in either direction. One returns a
 * node id for an identifier, the other returns an identifier string for a node id. Each request
 * carries the caller's cookie.
 */
using System.Net;

using jalriZa.API.APIUtils;
using jalriZa.API.Utopia.DataClasses;

namespace jalriZa.API.Utopia.Controllers
{
   public class LegacyFolderMappingController : UtopiaBaseController
   {
      public static void AddMapping(string cookie, long nodeId, string identifier)
      {
         const string method = "PUT";

         // The identifier is escaped. The path begins with "?" because GetRequest appends it
         // directly to the controller name.
         ControllerBase.SendAndReceive(GetRequest(string.Format("?id={0}&identifier={1}", nodeId, System.Uri.EscapeDataString(identifier)), cookie, method));
      }

      public static long GetMapping(string cookie, string identifer)
      {
         const string method = "GET";

         // The query key here is identifer, not the identifier key used by AddMapping. The reply
         // is deserialized as a long.
         return ControllerBase.SendAndReceive<long>(GetRequest(string.Format("?identifer={0}", System.Uri.EscapeDataString(identifer)), cookie, method));
      }

      public static string GetMapping(string cookie, long nodeId)
      {
         const string method = "GET";

         // The reply to a lookup by node id is deserialized as a string.
         return ControllerBase.SendAndReceive<string>(GetRequest(string.Format("?id={0}", nodeId), cookie, method));
      }

      public static HttpWebRequest GetRequest(string apiMethod, string cookie, string method = "POST")
      {
         UtopiaBaseController.InitURL();

         // apiMethod is appended with no slash, so every call hits this one path and varies only
         // in its query string.
         var request = ControllerBase.GenerateWebRequest("api/LegacyFolderMapping" + apiMethod, method);
         request.ContentType = "application/json";
         UtopiaBaseController.AddCookie(request, cookie);

         return request;
      }
   }
}
