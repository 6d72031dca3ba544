/*
 * Reads and posts node triggers through requests under "api/NodeTrigger", built by GetRequest and
 * sent with ControllerBase.SendAndReceive. The reply is deserialized into a NodeTrigger.
 */
using System.Net;
using jalriZa.API.APIUtils;
using jalriZa.API.Utopia.DataClasses;
using jalriZa.API.Utopia.Enums;

namespace jalriZa.API.Utopia.Controllers
{
    public class NodeTriggerController : UtopiaBaseController
    {
        public static NodeTrigger Get(string cookie, long id, TriggerTypeEnum triggerType)
        {
            // The enum is interpolated with its default ToString, so the query carries the member
            // name, not its number.
            return ControllerBase.SendAndReceive<NodeTrigger>(GetRequest($"?id={id}&triggerType={triggerType}", cookie, "GET"));
        }

        public static NodeTrigger Post(string cookie, NodeTrigger trigger)
        {
            // Here the node id goes in a path segment, for example "/42", not in the query.
            return ControllerBase.SendAndReceive<NodeTrigger>(GetRequest($"/{trigger.NodeId}", cookie, "POST"), trigger);
        }

        public static HttpWebRequest GetRequest(string apiMethod, string cookie, string method = "POST")
        {
            InitURL();

            var request = ControllerBase.GenerateWebRequest("api/NodeTrigger" + apiMethod, method);

            request.ContentType = "application/json";

            AddCookie(request, cookie);

            return request;
        }
    }
}
