/*
 * OidcClient options whose logger factory forwards to Serilog. The factory is static and shared by
 * every instance, and each constructor call registers a provider on it that writes to
 * Constants.RootLogger with this type as the source context.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using Serilog.Extensions.Logging;

namespace Flex.Desktop.Common.LogIn
{
    public class FlexOidcClientOptions : IdentityModel.OidcClient.OidcClientOptions
    {
        private static readonly ILoggerFactory loggerFactory = new LoggerFactory();

        [JsonIgnore]
        public ILoggerFactory LoggerFactory { get; } = loggerFactory;

        public FlexOidcClientOptions()
        {
            loggerFactory.AddProvider(new SerilogLoggerProvider(Constants.RootLogger.ForContext<FlexOidcClientOptions>()));
        }
    }
}
