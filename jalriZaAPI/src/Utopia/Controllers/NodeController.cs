/*
 * Static wrappers for the node endpoints of the remote API: each one builds an HttpWebRequest
 * through GetRequest and hands it to ControllerBase.SendAndReceive, deserializing the reply into a
 * Node or a List<Node> where one is expected. The apiMethod string is appended directly to
 * "api/node", so queries start with "?" and an empty string targets the bare path. The cookie
 * argument is sent as the bearer token on every call.
 */
using jalriZa.API.APIUtils;
using jalriZa.API.Utopia.DataClasses;
using System.Collections.Generic;
using System.Net;

namespace jalriZa.API.Utopia.Controllers
{
    public class NodeController : UtopiaBaseController
    {
        public static Node GetNode(string cookie, long nodeId)
        {
            return ControllerBase.SendAndReceive<Node>(GetRequest($"?id={nodeId}", cookie, "GET"));
        }

        public static List<Node> GetWorkspaces(string cookie)
        {
            return ControllerBase.SendAndReceive<List<Node>>(GetRequest($"?operation=DATA", cookie, "GET"));
        }

        public static List<Node> GetNodes(string cookie, long? parentId = null)
        {
            // Yields an empty string when no parent is given, so the query is
            // "?operation=children"; with parentId 42 it is "?operation=children&id=42".
            var idParameter = $"{(parentId == null ? "" : "&id=" + parentId.Value.ToString())}";
            return ControllerBase.SendAndReceive<List<Node>>(GetRequest($"?operation=children{idParameter}", cookie, "GET"));
        }

        public static Node CreateWorkspace(string cookie, string name)
        {
            // No method is passed, so GetRequest's default POST applies, and the body is an object
            // with one name property.
            return ControllerBase.SendAndReceive<Node>(GetRequest($"?operation=root", cookie), new { name });
        }

        public static Node Create(string cookie, Node node)
        {
            return ControllerBase.SendAndReceive<Node>(GetRequest($"", cookie, "POST"), node);
        }

        public static Node Update(string cookie, Node node)
        {
            return ControllerBase.SendAndReceive<Node>(GetRequest($"?id={node.Id}", cookie, "PUT"), node);
        }

        public static void Delete(string cookie, long nodeId)
        {
            ControllerBase.SendAndReceive(GetRequest($"?id={nodeId}", cookie, method: "DELETE"));
        }

        public static HttpWebRequest GetRequest(string apiMethod, string cookie, string method = "POST")
        {
            // Runs first so that a base URL is in place before the request is generated.
            InitURL();

            var request = ControllerBase.GenerateWebRequest("api/node" + apiMethod, method);

            request.ContentType = "application/json";

            AddCookie(request, cookie);

            return request;
        }
    }
}
