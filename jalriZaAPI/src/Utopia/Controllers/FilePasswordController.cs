/*
 * Posts a FilePasswordApplyRequest as the JSON body to api/FilePassword, with the caller's cookie
 * attached by GetRequest, and returns nothing.
 */
using System.Net;

using jalriZa.API.APIUtils;
using jalriZa.API.Utopia.DataClasses;

namespace jalriZa.API.Utopia.Controllers
{
   public class FilePasswordController : UtopiaBaseController
   {
      public static void Post(string cookie, FilePasswordApplyRequest request)
      {
         const string method = "POST";

         ControllerBase.SendAndReceive(GetRequest(string.Format("FilePassword"), cookie, method), request);
      }

      public static HttpWebRequest GetRequest(string apiMethod, string cookie, string method = "POST")
      {
         UtopiaBaseController.InitURL();

         var request = ControllerBase.GenerateWebRequest("api/" + apiMethod, method);
         request.ContentType = "application/json";
         // Unlike AuthenticationController.GetRequest, this attaches the session cookie to every
         // request it builds.
         UtopiaBaseController.AddCookie(request, cookie);

         return request;
      }
   }
}
