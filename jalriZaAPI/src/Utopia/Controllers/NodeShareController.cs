/*
 * Posts or deletes node shares by sending requests built by GetRequest, with paths under
 * "api/NodeShare", to ControllerBase.SendAndReceive. Neither call reads a result.
 */
using jalriZa.API.APIUtils;
using jalriZa.API.Utopia.DataClasses;
using System.Net;

namespace jalriZa.API.Utopia.Controllers
{
    public class NodeShareController : UtopiaBaseController
    {
        public static void Post(string cookie, NodeShare nodeShare)
        {
            // The empty apiMethod targets the bare "api/NodeShare" path, with the share as the
            // body.
            ControllerBase.SendAndReceive(GetRequest($"", cookie, "POST"), nodeShare);
        }

        public static void Delete(string cookie, long id)
        {
            ControllerBase.SendAndReceive(GetRequest($"?id={id}", cookie, method: "DELETE"));
        }

        public static HttpWebRequest GetRequest(string apiMethod, string cookie, string method = "POST")
        {
            InitURL();

            var request = ControllerBase.GenerateWebRequest("api/NodeShare" + apiMethod, method);

            request.ContentType = "application/json";

            AddCookie(request, cookie);

            return request;
        }
    }
}
