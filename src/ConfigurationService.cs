/*
 * Builds one process-wide configuration the first time it is read, from JSON settings files in the
 * current working directory and then from environment variables.
 */
using Microsoft.Extensions.Configuration;
using System;
using System.IO;

namespace Flex.Desktop.Common
{
    public class ConfigurationService
    {
        static ConfigurationService()
        {
            var environment = Environment.GetEnvironmentVariable("NETCORE_ENVIRONMENT");
            // Later sources override earlier ones, so environment variables beat the
            // per-environment file, which beats the base file; both files are optional and re-read
            // when they change.
            Configuration = new ConfigurationBuilder()
                .SetBasePath(Directory.GetCurrentDirectory())
                .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true)
                .AddJsonFile($"appsettings.{environment}.json", optional: true, reloadOnChange: true)
                .AddEnvironmentVariables()
                .Build();
        }

        public static IConfiguration Configuration { get; private set; }
    }
}
