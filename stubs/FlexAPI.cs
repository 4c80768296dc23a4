/*
 * Stand-in for the Xbim.Flex.Client API client package, which no registry here serves. Only the
 * members this library calls: a small client that sends real requests under BaseUrl (the Tenants
 * resource, with OData query options) and reads and writes JSON through Newtonsoft.Json.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xbim.Flex.Client
{
    public class FlexAPI
    {
        private readonly HttpClient _httpClient;

        public FlexAPI(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public string BaseUrl { get; set; } = "";

        public Task<ODataListResponseOfTenant> Tenants_GetAsync(string expand = null, string filter = null, string orderby = null)
        {
            var query = new List<string>();
            if (expand != null)
                query.Add("$expand=" + Uri.EscapeDataString(expand));
            if (filter != null)
                query.Add("$filter=" + Uri.EscapeDataString(filter));
            if (orderby != null)
                query.Add("$orderby=" + Uri.EscapeDataString(orderby));
            var path = query.Count == 0 ? "Tenants" : "Tenants?" + string.Join("&", query);
            return SendAsync<ODataListResponseOfTenant>(HttpMethod.Get, path, null);
        }

        public Task<Tenant> Tenants_GetAsync(Guid tenantId)
        {
            return SendAsync<Tenant>(HttpMethod.Get, "Tenants/" + tenantId, null);
        }

        public Task<Tenant> Tenants_PostAsync(TenantCreate body)
        {
            return SendAsync<Tenant>(HttpMethod.Post, "Tenants", body);
        }

        private async Task<T> SendAsync<T>(HttpMethod method, string path, object body)
        {
            using (var request = new HttpRequestMessage(method, BaseUrl.TrimEnd('/') + "/" + path))
            {
                if (body != null)
                    request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                using (var response = await _httpClient.SendAsync(request).ConfigureAwait(false))
                {
                    var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                        throw new HttpRequestException($"{method} {path} answered {(int)response.StatusCode}: {text}");
                    return JsonConvert.DeserializeObject<T>(text);
                }
            }
        }
    }

    public class ODataListResponseOfTenant
    {
        public List<Tenant> Value { get; set; } = new List<Tenant>();
    }

    public class Tenant
    {
        public Guid TenantId { get; set; }

        public DateTimeOffset? DateJoined { get; set; }
    }

    public class TenantCreate
    {
        public string Name { get; set; }
    }
}
