/*
 * Creates API clients that send the given token as a Bearer authorization header and point at the
 * configured base addresses; each call builds a new HttpClient.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using Xbim.Flex.Client;
using Xbim.Flex.Comms.Client;

namespace Flex.Desktop.Common
{
    public class FlexService
    {
        public static FlexAPI GetFlexApi(string authToken)
        {
            var http = new HttpClient()
            {
                DefaultRequestHeaders =
                {
                    Authorization = new AuthenticationHeaderValue("Bearer", authToken)
                }
            };
            // set url
            var api = new FlexAPI(http);
            // override the basepoint to allow for test
            api.BaseUrl = Constants.FlexApiBasepoint;
            return api;
        }

        public static CommsAPI GetCommsApi(string authToken)
        {
            var http = new HttpClient();
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authToken);
            // Unlike the API client above, this client takes its base address through the
            // constructor.
            var api = new CommsAPI(Constants.CommsApiEndpoint, http);
            return api;
        }
    }
}
