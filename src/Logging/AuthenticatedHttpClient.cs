/*
 * HTTP client for the Serilog HTTP sink. It attaches the current access token as a bearer header
 * and declines to send while no one is logged in.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Serilog.Sinks.Http;

namespace Flex.Desktop.Common.Logging
{
    public class AuthenticatedHttpClient : IHttpClient
    {
        private readonly HttpClient client;

        public AuthenticatedHttpClient()
        {
            client = CreateHttpClient();
        }

        public void Configure(IConfiguration configuration)
        {
        }

        public Task<HttpResponseMessage> PostAsync(string requestUri, Stream contentStream, CancellationToken cancellationToken)
        {
            if (LogInService.IsLoggedIn)
            {
                var token = LogInService.AccessToken;
                // Set on the default headers before every post, so the current AccessToken value
                // is always the one sent.
                client.DefaultRequestHeaders.Authorization =
                    new AuthenticationHeaderValue("Bearer", token);

                var content = new StreamContent(contentStream);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                return client.PostAsync(requestUri, content, cancellationToken);
            }

            // No request is made; the sink receives a synthetic 401 response instead.
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.Unauthorized));
        }

        private static HttpClient CreateHttpClient()
        {
            return new HttpClient();
        }

        #region IDisposable Support

        private bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            // Guard so that repeated Dispose calls dispose the inner client only once.
            if (!disposedValue)
            {
                if (disposing)
                    client.Dispose();

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion IDisposable Support
    }
}
