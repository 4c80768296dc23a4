/*
 * Batch formatter for the HTTP sink that writes events as newline-delimited lines instead of a
 * single JSON array.
 */
using System.Collections.Generic;
using System.IO;
using Serilog.Sinks.Http;

namespace Flex.Desktop.Common.Logging
{
    public class ClefBatchFormatter : IBatchFormatter
    {
        /// <summary>
        /// 262144 bytes is 256 KiB, kept as EventBodyLimitBytes for the sink's logEventLimitBytes;
        /// callers may pass another limit or null.
        /// </summary>
        public ClefBatchFormatter(long? eventBodyLimitBytes = 262144L)
        {
            EventBodyLimitBytes = eventBodyLimitBytes;
        }

        public long? EventBodyLimitBytes { get; }

        /// <summary>
        /// Format log events in CLEF, one log entry per line
        /// </summary>
        /// <param name="logEvents">The events to send to the server.</param>
        /// <param name="output">The destination Stream or TextWriter.</param>
        public void Format(IEnumerable<string> logEvents, TextWriter output)
        {
            foreach (var logEvent in logEvents)
            {
                output.WriteLine(logEvent);
            }
        }
    }
}
