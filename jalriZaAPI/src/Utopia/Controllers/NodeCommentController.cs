/*
 * Reads and creates comments on a node through api/NodeComment, with the caller's cookie attached
 * to each request by GetRequest.
 */
using System.Collections.Generic;
using System.Net;

using jalriZa.API.APIUtils;
using jalriZa.API.Utopia.DataClasses;

namespace jalriZa.API.Utopia.Controllers
{
   public class NodeCommentController : UtopiaBaseController
   {
      public static List<NodeComment> GetComments(string cookie, long nodeId)
      {
         const string method = "GET";

         // Node 42 gives api/NodeComment?id=42, and the reply is read as a list of comments.
         return ControllerBase.SendAndReceive<List<NodeComment>>(GetRequest(string.Format("?id={0}", nodeId), cookie, method));
      }

      public static NodeComment Create(string cookie, NodeComment comment)
      {
         const string method = "POST";

         // An empty apiMethod leaves the URL as api/NodeComment. The comment is sent as the JSON
         // body, and the reply is deserialized as a NodeComment.
         return ControllerBase.SendAndReceive<NodeComment>(GetRequest(string.Format(""), cookie, method), comment);
      }

      public static HttpWebRequest GetRequest(string apiMethod, string cookie, string method = "POST")
      {
         UtopiaBaseController.InitURL();

         var request = ControllerBase.GenerateWebRequest("api/NodeComment" + apiMethod, method);
         request.ContentType = "application/json";
         UtopiaBaseController.AddCookie(request, cookie);

         return request;
      }
   }
}
