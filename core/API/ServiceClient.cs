/*
 * Reads the user's VPN services through ApiClient.Send. It can fetch a page of the list, one
 * service, or the access info the dialers use. A 4xx reply answers null.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Telsavex.Core.API.ApiModels;

namespace Telsavex.Core.API
{
    public class ServiceClient : ApiClient
    {
        /// <summary>
        /// The keyword is escaped, so spaces or '&amp;' stay inside the query value. An empty
        /// keyword still sends "keyword=".
        /// </summary>
        public Task<ListResponse<Service>?> FetchServices(int page, int size, string keyword = "") =>
            Send<ListResponse<Service>>(HttpMethod.Get,
                $"api/services?page={page}&size={size}&keyword={Uri.EscapeDataString(keyword)}");

        public Task<ObjectResponse<Service>?> GetServiceDetail(string subId) =>
            Send<ObjectResponse<Service>>(HttpMethod.Get, $"api/services/{Uri.EscapeDataString(subId)}");

        /// <summary>What the dialers need to bring the service's tunnel up.</summary>
        public Task<ObjectResponse<AccessInfo>?> GetAccessInfo(string subId) =>
            Send<ObjectResponse<AccessInfo>>(HttpMethod.Get, $"api/services/{Uri.EscapeDataString(subId)}/access");
    }
}
