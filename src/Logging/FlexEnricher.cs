/*
 * Adds a fixed client id, this assembly's file version, the host application's file version and,
 * when logged in, the user id to every log event. AddPropertyIfAbsent keeps any value an event
 * already carries.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using Serilog.Core;
using Serilog.Events;

namespace Flex.Desktop.Common.Logging
{
    public class FlexEnricher : ILogEventEnricher
    {
        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("ClientId", Constants.ClientId));
            logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("V", VersionString));
            logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("R", RevitVersionString));
            if (LogInService.IsLoggedIn)
            {
                var userId = propertyFactory.CreateProperty("UserId", LogInService.UserId);
                logEvent.AddPropertyIfAbsent(userId);
            }
        }

        private Lazy<string> AppVersion => new Lazy<string>(() => GetVersion());

        private Lazy<string> RevitVersion => new Lazy<string>(() => GetRevitVersion());

        public string VersionString => AppVersion.Value;

        public string RevitVersionString => RevitVersion.Value;

        private string GetVersion()
        {
            return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
        }

        private string GetRevitVersion()
        {
            try
            {
                // Type.GetType returns null when the named type can't be found, so the dereference
                // that follows throws and the catch yields an empty string.
                var v = System.Type.GetType("Autodesk.Revit.ApplicationServices.Application, RevitAPI").Assembly;
                return FileVersionInfo.GetVersionInfo(v.Location).FileVersion;
            }
            catch
            {
                return "";
            }
        }
    }
}
