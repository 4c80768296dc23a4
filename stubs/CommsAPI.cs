/*
 * Stand-in for the Xbim.Flex.Comms.Client API client package, which no registry here serves. This
 * library only constructs the client, so it only keeps its base address and HTTP client.
 */
using System.Net.Http;

namespace Xbim.Flex.Comms.Client
{
    public class CommsAPI
    {
        private readonly HttpClient _httpClient;

        public CommsAPI(string baseUrl, HttpClient httpClient)
        {
            BaseUrl = baseUrl;
            _httpClient = httpClient;
        }

        public string BaseUrl { get; set; }
    }
}
