using System;
using System.IO;
using System.Linq;

namespace Flex.Desktop.Common.CDE
{
    public class FolderIconHelper
    {
        public static void CreateFolderIcon(string folder)
        {
            var invalid = Path.GetInvalidPathChars();
            var appLoc = AppDomain.CurrentDomain.GetAssemblies().              
                Where(a => a.FullName.ToLowerInvariant().Contains("flex") && a.Location != null && invalid.All(c=>!a.Location.Contains(c)) && File.Exists(a.Location)).FirstOrDefault()?.Location;

            if (string.IsNullOrWhiteSpace(appLoc))
                return;
            appLoc = Path.GetDirectoryName(appLoc);

            var iconRes = Directory.EnumerateFiles(appLoc, "*.exe").Where(d => d.ToLowerInvariant().Contains("uploader")).FirstOrDefault();
            if(iconRes == null)
                iconRes = Directory.EnumerateFiles(appLoc, "*.ico", 
                    SearchOption.AllDirectories).FirstOrDefault();
            if(string.IsNullOrWhiteSpace(iconRes))
                return;

            if(!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            var iniFile = Path.Combine(folder, "Desktop.ini");
            if(IniFileExists(iniFile))
            {
                // remove the Hidden and System attributes so that the existing desktop.ini can be overwritten
                File.SetAttributes(iniFile, File.GetAttributes(iniFile) & ~(FileAttributes.Hidden | FileAttributes.System));
            }
            using(var swOut = File.CreateText(iniFile))
            {
                swOut.WriteLine("[.ShellClassInfo]");
                //ini inside the icon res
                swOut.WriteLine("IconResource=" + iconRes + ",0");
                swOut.Close();
            }

            //set the ini file so that hidden and system attributes so that explorer doesn't show it
            File.SetAttributes(iniFile, File.GetAttributes(iniFile) | FileAttributes.Hidden | FileAttributes.System);

            //set the file attribute of the target folder that will contain the ini file as system file
            File.SetAttributes(folder, File.GetAttributes(folder) | FileAttributes.System);

        }

        private static bool IniFileExists(string iniPath)
        {
            try
            {
                var fi = new FileInfo(iniPath);
                return fi.Exists;
            }
            catch (FileNotFoundException)
            {
                return false;
            }
        }
    }
}
