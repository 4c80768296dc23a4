/*
 * Lets the runtime find assemblies it failed to locate by searching a list of folders, plus the
 * folder holding this assembly, for a file with a matching simple name and at least the requested
 * version. Initialise registers the handler first and then takes a context logger, so
 * Constants.SetUpLogger must have run before it; resolutions that happen before the logger is set
 * are not logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Serilog;
using Serilog.Core;

namespace Flex.Desktop.Common
{
    public static class DependencyManager
    {
        /// <summary>
        /// Callers may add folders at any time; duplicates are removed on each resolution.
        /// </summary>
        public static List<string> AssemblyFolders = new List<string>();

        private static ILogger log;

        public static void Initialise()
        {
            SetupAssemblyResolver();
            log = Constants.RootLogger.ForContext(typeof(DependencyManager));
        }

        private static void SetupAssemblyResolver()
        {
            AppDomain.CurrentDomain.AssemblyResolve += FlexDependencyResolver;
        }

        private static Assembly FlexDependencyResolver(object sender, ResolveEventArgs args)
        {
            try
            {
                // The folder holding this assembly is added on first use, so it and its subfolders
                // are searched as well.
                AssemblyFolders = AssemblyFolders.Distinct().ToList();
                var flexDir = new DirectoryInfo(Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath) ?? "");
                if (!AssemblyFolders.Contains(flexDir.FullName))
                {
                    AssemblyFolders.Add(flexDir.FullName);
                }

                var requestedAssembly = new AssemblyName(args.Name);
                var files = new List<FileInfo>();
                foreach (var folder in AssemblyFolders)
                {
                    // Every file in each folder tree whose name contains the simple name is
                    // collected, so a request for Foo also gathers Foo.Bar.dll, which the exact
                    // name check below then drops.
                    files.AddRange(new DirectoryInfo(folder).GetFiles("*.*", SearchOption.AllDirectories).Where(f => f.Name.Contains(requestedAssembly.Name)));
                }
                foreach (var file in files)
                {
                    if (!file.FullName.ToLower().EndsWith(".dll") && !file.FullName.ToLower().EndsWith(".exe"))
                    {
                        continue;
                    }

                    var fileAssemblyName = AssemblyName.GetAssemblyName(file.FullName);
                    if (fileAssemblyName.FullName.Split(',').ElementAt(0) != args.Name.Split(',').ElementAt(0))
                    {
                        //if names don't match then skip
                        continue;
                    }
                    // A file is skipped only when its version is lower than requested; if the
                    // request carries no version, the comparison is false and any version passes.
                    // The first match in folder order wins, not the highest version.
                    if (fileAssemblyName.Version < requestedAssembly.Version)
                    {
                        continue;
                    }

                    log?.Debug("Redirecting assembly load of {args} loaded by {assembly}",
                        args.Name, 
                        args.RequestingAssembly == null ? "(unknown)" : args.RequestingAssembly.FullName
                    );
                    return Assembly.LoadFrom(file.FullName);
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as an unreadable assembly file, ends the search with null,
                // leaving the load unresolved by this handler.
                log?.Error(ex, "Failed to load assembly {assembly}", args.Name);
                return null;
            }
            
            return null;
        }
    }
}
