/*
 * OidcClient options whose logger factory forwards to Serilog. Each constructor call registers a
 * provider on the base LoggerFactory, the one OidcClient reads, that writes to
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
        public FlexOidcClientOptions()
        {
            LoggerFactory.AddProvider(new SerilogLoggerProvider(Constants.RootLogger.ForContext<FlexOidcClientOptions>()));
        }
    }
}
