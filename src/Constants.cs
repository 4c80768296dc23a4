/*
 * Holds service addresses, application folders and the root logger, all fixed by the static
 * constructor from configuration with built-in fallbacks. Touching any member runs that
 * constructor first, so the folders exist and the addresses are set before SetUpLogger builds its
 * sinks from them. RootLogger stays null until SetUpLogger runs, so SetUpLogger must be called
 * before any other code asks RootLogger for a context logger.
 */
using Flex.Desktop.Common.Logging;
using Serilog;
using Serilog.Sinks.Http;
using System;
using System.IO;

namespace Flex.Desktop.Common
{
    public static class Constants
    {
        public static readonly string AuthBasepoint;
        public static readonly string FlexApiBasepoint;
        public static readonly string FlexHomeEndPoint;
        public static readonly string CommsHomeEndPoint;
        public static readonly string CommsApiEndpoint;
        public static readonly Guid DockingGuid = new Guid("{DDA215A9-3550-4C30-8849-098ED9EB81C8}");
        public const string ClientId = "flex.revit";
        public static readonly string ProviderName = "Xbim.Comms.Api";
        public static readonly string AppDataDir;
        public static readonly string LogDataDir;
        public static readonly string JobsDir;
        public static Serilog.Core.Logger RootLogger { get; private set; }

        /// <summary>
        /// Writes events both to an HTTP endpoint under the API base address and to a local text
        /// file named after name; HTTP events are first buffered in files under the log folder and
        /// shipped every 10 seconds, up to 1000 a batch.
        /// </summary>
        public static void SetUpLogger(string name)
        {
            var logPath = Path.Combine(LogDataDir, name + ".log");
            // The batch limit is 256 * 1024 = 262,144 bytes, and this formatter's event body limit
            // also caps each single event sent over HTTP.
            var batchFormatter = new ClefBatchFormatter(256 * 1024);
            // The overall minimum of Information is applied before the per-sink restrictions, so
            // the file sink's Verbose setting lets nothing below Information through. Buffer files
            // may reach 1048576 * 1024 bytes each, with 31 kept, and the text file is limited to
            // 10240 * 1000 = 10,240,000 bytes.
            var configuration = new LoggerConfiguration()
                .Enrich.FromLogContext()
                .Enrich.WithMachineName()
                .Enrich.With(new FlexEnricher())
                .WriteTo.DurableHttpUsingFileSizeRolledBuffers(requestUri: $"{FlexApiBasepoint}/logs/ImportJson",
                    bufferBaseFileName: Path.Combine(LogDataDir, "FlexLogBuffer"),
                    bufferFileSizeLimitBytes: 1048576L * 1024,
                    retainedBufferFileCountLimit: 31,
                    logEventLimitBytes: batchFormatter.EventBodyLimitBytes,
                    logEventsInBatchLimit: 1000,
                    period: TimeSpan.FromSeconds(10),
                    textFormatter: new ClefEventFormatter(),
                    batchFormatter: batchFormatter,
                    restrictedToMinimumLevel: Serilog.Events.LogEventLevel.Information,
                    httpClient: new AuthenticatedHttpClient())
                .WriteTo.File(logPath,
                    restrictedToMinimumLevel: Serilog.Events.LogEventLevel.Verbose,
                    outputTemplate: "[{Timestamp:HH:mm:ss} {Level}] {SourceContext}{NewLine}{Message}{NewLine}{Exception}{NewLine}",
                    fileSizeLimitBytes: 10240 * 1000, retainedFileCountLimit: 31)
                .MinimumLevel.Information();
            
            RootLogger = configuration.CreateLogger();
            RootLogger.Debug("Serilog logging initialised");
        }

        static Constants()
        {
            // Each address comes from its configuration key when that key is set, otherwise from
            // the fallback; the API base is read from the key ApiBasepoint.
            AuthBasepoint = ConfigurationService.Configuration["AuthBasepoint"] ?? "https://id.vendor.example";
            FlexApiBasepoint = ConfigurationService.Configuration["ApiBasepoint"] ?? "https://api.vendor.example";
            FlexHomeEndPoint = ConfigurationService.Configuration["FlexHomeEndPoint"] ?? "https://app.vendor.example";
            CommsHomeEndPoint = ConfigurationService.Configuration["CommsHomeEndPoint"] ?? "https://comms.vendor.example";
            CommsApiEndpoint = ConfigurationService.Configuration["CommsApiEndPoint"] ?? "https://comms-api.vendor.example";

            // All folders sit under the roaming application data folder and are created here when
            // absent, so later writes of logs, jobs and profile files can rely on them existing.
            AppDataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Flex");
            LogDataDir = Path.Combine(AppDataDir, "Logs");
            JobsDir = Path.Combine(AppDataDir, "Jobs");
            if (!Directory.Exists(AppDataDir))
            {
                Directory.CreateDirectory(AppDataDir);
            }
            if (!Directory.Exists(LogDataDir))
            {
                Directory.CreateDirectory(LogDataDir);
            }
            if (!Directory.Exists(JobsDir))
            {
                Directory.CreateDirectory(JobsDir);
            }
        }
    }
}
