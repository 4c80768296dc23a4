/*
 * Checks the assembly resolver that DependencyManager.Initialise installs. It uses assemblies
 * emitted to disk at run time, each in a temporary folder registered in
 * DependencyManager.AssemblyFolders.
 */
using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using Xunit;

namespace Flex.Desktop.Common.Tests
{
    public class DependencyManagerTests
    {
        private static string EmitAssembly(string name, string version)
        {
            var folder = TestSupport.NewTempDir();
            var assemblyName = new AssemblyName(name) { Version = new Version(version) };
            // AssemblyBuilderAccess.Save needs the .NET Framework. Each build gets its own folder,
            // so two builds can share one file name.
            var builder = AppDomain.CurrentDomain.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.Save, folder);
            builder.DefineDynamicModule(name, name + ".dll").DefineType(name + ".Marker", TypeAttributes.Public).CreateType();
            builder.Save(name + ".dll");
            DependencyManager.AssemblyFolders.Add(folder);
            return folder;
        }

        [Fact]
        public void Resolver_LoadsFromARegisteredFolder_SkippingLowerVersionsAndLongerNames()
        {
            TestSupport.EnsureLogger();
            DependencyManager.Initialise();
            EmitAssembly("ResolvedLibExtra", "3.0.0.0");
            EmitAssembly("ResolvedLib", "1.0.0.0");
            var expected = EmitAssembly("ResolvedLib", "2.0.0.0");

            var loaded = Assembly.Load("ResolvedLib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=null");

            Assert.Equal(new Version(2, 0, 0, 0), loaded.GetName().Version);
            Assert.Equal(Path.Combine(expected, "ResolvedLib.dll"), loaded.Location);
        }
    }
}
