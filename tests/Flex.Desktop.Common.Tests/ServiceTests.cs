/*
 * Checks the services against the endpoints in appsettings.json, all on 127.0.0.1. The tests cover
 * the endpoint constants and their folders, the bearer token the API clients send, the update
 * check and what it caches, and resetting tenants while signed out. LocalServer plays the server
 * on port 48218, and the test expecting a network error relies on nothing listening there.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xbim.Flex.Client;
using Xunit;

namespace Flex.Desktop.Common.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void Constants_ReadEndpointsFromConfigurationAndCreateFolders()
        {
            // Auth uses its own port, so only calls to the 48218 endpoints reach LocalServer.
            Assert.Equal("http://127.0.0.1:48219", Constants.AuthBasepoint);
            Assert.Equal("http://127.0.0.1:48218/api", Constants.FlexApiBasepoint);
            Assert.Equal("http://127.0.0.1:48218/home", Constants.FlexHomeEndPoint);
            Assert.Equal("http://127.0.0.1:48218/comms", Constants.CommsHomeEndPoint);
            Assert.Equal("http://127.0.0.1:48218/comms-api", Constants.CommsApiEndpoint);
            Assert.True(Directory.Exists(Constants.AppDataDir) && Directory.Exists(Constants.LogDataDir) && Directory.Exists(Constants.JobsDir));
        }

        [Fact]
        public async Task ApiClients_SendTheBearerTokenToTheConfiguredEndpoints()
        {
            var id = Guid.NewGuid();
            using (var server = new LocalServer(r => (200, "{\"TenantId\":\"" + id + "\"}")))
            {
                // The recorded request holds the method, the path under "/api" and the
                // Authorization header, showing that the token goes out as "Bearer token-1".
                var tenant = await FlexService.GetFlexApi("token-1").Tenants_GetAsync(id);

                Assert.Equal(id, tenant.TenantId);
                Assert.Equal("GET /api/Tenants/" + id + " Bearer token-1", server.Requests.Single());
                // The comms client only keeps its base address, so that is all the test checks.
                Assert.Equal(Constants.CommsApiEndpoint, FlexService.GetCommsApi("token-1").BaseUrl);
            }
        }

        [Fact]
        public async Task CheckForUpdate_CachesOnlyASuccessfulFetch()
        {
            TestSupport.EnsureLogger();
            // With no listener, the check returns false instead of throwing.
            Assert.False(await VersionService.CheckForUpdate()); // nothing listens: a network error

            var answer = (status: 500, body: "{}");
            UpdateAvailableChangeEventArgs raised = null;
            VersionService.UpdateStatusChanged += (sender, e) => raised = e;
            using (var server = new LocalServer(r => answer))
            {
                // A 500 and a body that is not JSON both give false. Each leaves LastChecked at
                // its minimum and raises no event, so a failed fetch is never cached.
                Assert.False(await VersionService.CheckForUpdate());
                answer = (200, "not json");
                Assert.False(await VersionService.CheckForUpdate());
                Assert.Equal(DateTime.MinValue, VersionService.LastChecked);
                Assert.Null(raised);

                answer = (200, "{\"version\":\"99.1.0.0\"}");
                // A higher version gives true and raises UpdateStatusChanged with that version and
                // a download link containing it.
                Assert.True(await VersionService.CheckForUpdate());
                Assert.True(raised.IsUpdateAvailable);
                Assert.Equal(new Version(99, 1, 0, 0), raised.LatestVersion);
                Assert.Equal(VersionService.DownloadMsiUrl, raised.DownloadLink);
                Assert.Contains("99.1.0.0", raised.DownloadLink);

                answer = (200, "{\"version\":\"0.1.0.0\"}");
                Assert.True(await VersionService.CheckForUpdate());
                Assert.Equal(3, server.Requests.Count);
                // Every request goes to the version file's path.
                Assert.All(server.Requests, r => Assert.StartsWith("GET /flexrevit-version.json", r));
            }
        }

        [Fact]
        public async Task ResetTenant_WhenSignedOut_ClearsTenantsAndRejectsUnknownOnes()
        {
            var changes = 0;
            // A change to null adds 1 and a change to a tenant adds 100, so the total shows how
            // many events of each kind were raised.
            Action<object, TenantChangedEventArgs> handler = (sender, e) => changes += e.ActiveTenant == null ? 1 : 100;
            TenantService.ActiveTenantChanged += handler;
            try
            {
                // Called with false, the signed-out case this test names, ResetTenant clears the
                // tenants and raises exactly one change to null.
                await TenantService.ResetTenant(false);
            }
            finally
            {
                TenantService.ActiveTenantChanged -= handler;
            }

            Assert.Empty(TenantService.Tenants);
            Assert.Null(TenantService.ActiveTenant);
            Assert.Equal(1, changes);
            // With no tenants loaded, setting a tenant that is not in the list throws.
            Assert.Throws<Exception>(() => TenantService.SetActiveTenant(new Tenant { TenantId = Guid.NewGuid() }));
        }
    }
}
