/*
 * Sends batches of nodes to api/NodeBatch as a POST body, with the operation query value choosing
 * what the server does. GetChildren returns a flat list of nodes, and ADD returns
 * BatchItemResponse entries. Each request carries the caller's cookie.
 */
using System.Collections.Generic;
using System.Net;

using jalriZa.API.APIUtils;
using jalriZa.API.Utopia.DataClasses;

namespace jalriZa.API.Utopia.Controllers
{
   public class NodeBatchController : UtopiaBaseController
   {
      public static List<Node> GetChildren(string cookie, List<BatchItem<Node>> nodeBatch)
      {
         const string method = "POST";

         return ControllerBase.SendAndReceive<List<Node>>(GetRequest(string.Format("?operation=GetChildren"), cookie, method), nodeBatch);
      }

      public static List<BatchItemResponse<Node>> Create(string cookie, List<BatchItem<Node>> nodeBatch)
      {
         const string method = "POST";

         return ControllerBase.SendAndReceive<List<BatchItemResponse<Node>>>(GetRequest(string.Format("?operation=ADD"), cookie, method), nodeBatch);
      }

      public static HttpWebRequest GetRequest(string apiMethod, string cookie, string method = "POST")
      {
         UtopiaBaseController.InitURL();

         // apiMethod is appended directly, so arguments start with "?". For example, Create builds
         // api/NodeBatch?operation=ADD.
         var request = ControllerBase.GenerateWebRequest("api/NodeBatch" + apiMethod, method);
         request.ContentType = "application/json";
         UtopiaBaseController.AddCookie(request, cookie);

         return request;
      }
   }
}
