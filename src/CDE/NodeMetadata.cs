using System.IO;
using System.Xml.Serialization;

namespace Flex.Desktop.Common.CDE
{
    public class NodeMetadata
    {
        const string FileName = ".cde";

        // nothing stored in cde other than the vital in order not to duplicate
        // business data already handled on server, so compact repository wins
        public string ExternalId { get; set; }

        public CdeDirectoryType DirectoryType { get; set; }

        private static XmlSerializer GetSerializer()
        {
            return new XmlSerializer(typeof(NodeMetadata), "htt://schemas.xbim.net/cde-metadata-node");
        }

        public static NodeMetadata Deserialize(string directory)
        {            
            var path = Path.Combine(directory, FileName);
            var serializer = GetSerializer();
            if (!Exists(path))
                return null; // ignore it and use default values
            using (var fs = File.OpenRead(path))
            {
                return serializer.Deserialize(fs) as NodeMetadata;
            }
        }

        public void Serialize(string directory)
        {
            var path = Path.Combine(directory, FileName);
            var serializer = GetSerializer();

            if (Exists(path))
                File.SetAttributes(path, File.GetAttributes(path) & ~FileAttributes.Hidden);
            using (var fs = File.Create(path))
            {
                serializer.Serialize(fs, this);
                fs.Close();
            }
            // make it hidden (it is not supposed to change)
            var attrs = File.GetAttributes(path)|FileAttributes.Hidden;            
            File.SetAttributes(path, attrs);

        }

        private static bool Exists(string path)
        {
            try
            {
                var fi = new FileInfo(path);
                return fi.Exists;
            }
            catch (FileNotFoundException)
            {
                return false;
            }
        }
    }
}
