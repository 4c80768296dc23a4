/*
 * Tests InvokeAllAsync on a multicast async event handler, and the JSON round trip of a
 * ClaimsPrincipal through ClaimsPrincipalConverter.
 */
using System;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Flex.Desktop.Common.LogIn;
using Newtonsoft.Json;
using Xunit;

namespace Flex.Desktop.Common.Tests
{
    public class EventAndProfileTests
    {
        [Fact]
        public async Task InvokeAllAsync_RunsEveryHandlerAndEndsWhenAllHaveEnded()
        {
            var first = new TaskCompletionSource<bool>();
            var second = new TaskCompletionSource<bool>();
            var calls = 0;
            // TaskCompletionSource lets the test end each handler's task at a chosen moment.
            AsyncEventHandler<EventArgs> handler = (sender, e) => { calls++; return first.Task; };
            handler += (sender, e) => { calls++; return second.Task; };

            // Both handlers run before InvokeAllAsync returns. Its task stays open until every
            // handler's task has ended, so finishing only the first is not enough.
            var all = handler.InvokeAllAsync(this, EventArgs.Empty);
            Assert.Equal(2, calls);
            first.SetResult(true);
            Assert.False(all.IsCompleted);
            second.SetResult(true);
            await all;
        }

        [Fact]
        public void ClaimsPrincipalConverter_RoundTripsTheProfile()
        {
            var settings = new JsonSerializerSettings { Converters = { new ClaimsPrincipalConverter() } };
            var user = new ClaimsPrincipal(new ClaimsIdentity(new[]
            {
                new Claim("sub", "3f2504e0-4f89-11d3-9a0c-0305e82c3301"),
                new Claim("email", "ann@example.com"),
                new Claim("name", "Ann")
            }, "oidc"));

            // The round trip keeps the authentication type and the claims in their order.
            var read = JsonConvert.DeserializeObject<ClaimsPrincipal>(JsonConvert.SerializeObject(user, settings), settings);

            Assert.Equal("oidc", read.Identity.AuthenticationType);
            Assert.Equal(user.Claims.Select(c => c.Type + "=" + c.Value), read.Claims.Select(c => c.Type + "=" + c.Value));
            // A JSON null reads back as a null principal rather than throwing.
            Assert.Null(JsonConvert.DeserializeObject<ClaimsPrincipal>("null", settings));
        }
    }
}
