/*
 * Helpers shared by the tests: one logger for the whole run, reading files that a sink still holds
 * open, temporary folders, and a local HTTP listener on the port that appsettings.json names.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Flex.Desktop.Common.Tests
{
    internal static class TestSupport
    {
        public const string LoggerName = "tests";

        private static readonly Lazy<bool> logger = new Lazy<bool>(() =>
        {
            Constants.SetUpLogger(LoggerName);
            return true;
        });

        public static void EnsureLogger() => _ = logger.Value;

        public static string LogFile => Path.Combine(Constants.LogDataDir, LoggerName + ".log");

        public static string ReadShared(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        /// <summary>Polls until the condition holds or five seconds have passed.</summary>
        public static bool WaitFor(Func<bool> condition)
        {
            for (var i = 0; i < 50 && !condition(); i++)
                Thread.Sleep(100);
            return condition();
        }

        public static string NewTempDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "flex-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }

    /// <summary>
    /// Answers every request on http://127.0.0.1:48218/ with the given status and body, and keeps
    /// the requests it saw.
    /// </summary>
    internal sealed class LocalServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public LocalServer(Func<HttpListenerRequest, (int status, string body)> answer)
        {
            listener.Prefixes.Add("http://127.0.0.1:48218/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    lock (Requests)
                        Requests.Add(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " " + context.Request.Headers["Authorization"]);
                    var (status, body) = answer(context.Request);
                    var bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.StatusCode = status;
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        public System.Collections.Generic.List<string> Requests { get; } = new System.Collections.Generic.List<string>();

        public void Dispose() => listener.Close();
    }
}
