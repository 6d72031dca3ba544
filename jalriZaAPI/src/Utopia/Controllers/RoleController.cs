/*
 * Queries, creates, updates and deletes roles through requests under "api/Role", built by
 * GetRequest and sent with ControllerBase.SendAndReceive. Single lookups use query strings. Batch
 * lookups and batch creates post lists of BatchItem wrappers to sub-paths. Update and delete put
 * the id in a path segment.
 */
using jalriZa.API.APIUtils;
using jalriZa.API.Utopia.DataClasses;
using jalriZa.API.Utopia.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace jalriZa.API.Utopia.Controllers
{
    public class RoleController : UtopiaBaseController
    {
        public static List<Role> Get(string cookie, RoleEnum roleType)
        {
            // The enum is sent as its integer value, not its name.
            return ControllerBase.SendAndReceive<List<Role>>(GetRequest($"?roleType=" + ((int)roleType).ToString(), cookie, "GET"));
        }

        public static List<Role> Get(string cookie, RoleEnum roleType, string search)
        {
            // Escaping keeps reserved characters in the query, so "a b" becomes "a%20b". A null
            // search leaves "search=" empty.
            var escapedSearch = search == null ? null : Uri.EscapeDataString(search);
            return ControllerBase.SendAndReceive<List<Role>>(GetRequest($"?roleType={(int)roleType}&search={escapedSearch}", cookie, "GET"));
        }

        public static Role Get(string cookie, long roleId)
        {
            return ControllerBase.SendAndReceive<Role>(GetRequest($"?id=" + roleId.ToString(), cookie, "GET"));
        }

        public static List<Role> Get(string cookie, List<int> roleIds)
        {
            // Appended with no slash, so the path is "api/RoleBatch/Query".
            var apiMethod = $"Batch/Query";

            // Each id becomes a Role carrying only its Id, wrapped as one batch item.
            var batch = roleIds.Select(id => new BatchItem<Role>() { BatchObject = new Role() { Id = id } }).ToList();

            return ControllerBase.SendAndReceive<List<Role>>(GetRequest(apiMethod, cookie, "POST"), batch);
        }

        public static Role Create(string cookie, Role role)
        {
            return ControllerBase.SendAndReceive<Role>(GetRequest($"", cookie, "POST"), role);
        }

        public static Role GetOrCreate(string cookie, Role role)
        {
            // Sent as a one-item batch tagged "SDGuestUser" to the batch create endpoint.
            var batchItem = new BatchItem<Role>(role, "SDGuestUser");

            var batchResponse = CreateMissingRoles(cookie, new List<BatchItem<Role>>() { batchItem }).FirstOrDefault();

            // An empty reply list yields null, and an item that carries an error is turned into a
            // WebRequestException.
            if (batchResponse == null) return null;

            if (!String.IsNullOrEmpty(batchResponse.Error)) throw new WebRequestException($"{batchResponse.ExceptionType}: {batchResponse.Error}", null);

            return batchResponse.BatchObject;
        }

        public static List<BatchItemResponse<Role>> CreateMissingRoles(string cookie, List<BatchItem<Role>> roles)
        {
            return ControllerBase.SendAndReceive<List<BatchItemResponse<Role>>>(GetRequest($"Batch?operation=CREATE", cookie, "POST"), roles);
        }

        public static Role Update(string cookie, Role role)
        {
            return ControllerBase.SendAndReceive<Role>(GetRequest($"/" + role.Id.ToString(), cookie, "PUT"), role);
        }

        public static void Delete(string cookie, long roleId)
        {
            ControllerBase.SendAndReceive(GetRequest($"/" + roleId.ToString(), cookie, method: "DELETE"));
        }

        public static HttpWebRequest GetRequest(string apiMethod, string cookie, string method = "POST")
        {
            InitURL();

            var request = ControllerBase.GenerateWebRequest("api/Role" + apiMethod, method);

            request.ContentType = "application/json";

            AddCookie(request, cookie);

            return request;
        }
    }
}
