/*
 * Formats each log event as one compact JSON object by delegating to Serilog's
 * CompactJsonFormatter, which matches the line-per-event batches of ClefBatchFormatter.
 */
using Serilog.Events;
using Serilog.Formatting;
using Serilog.Formatting.Compact;
using System.IO;

namespace Flex.Desktop.Common.Logging
{
    public class ClefEventFormatter : ITextFormatter
    {
        private readonly ITextFormatter formatter;

        public ClefEventFormatter()
        {
            formatter = new CompactJsonFormatter();
        }

        public void Format(LogEvent logEvent, TextWriter output)
        {
            formatter.Format(logEvent, output);
        }
    }
}
