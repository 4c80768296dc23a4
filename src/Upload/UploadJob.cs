/*
 * Describes one upload job (its target, its working folder, the model file and the documents) and
 * stores it as XML. Open reads a job and remembers the file it came from, so a later Save()
 * without a path rewrites that file. CleanUp then removes the working folder and that job file.
 * Only public read/write properties reach the XML; the remembered path and the lock stay in
 * memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Flex.Desktop.Common.Upload
{
    public class UploadJob
    {
        private object _lock = new object();
        private string _path;
        /// <summary>
        /// One serializer is shared by all jobs. The namespace given becomes the default XML
        /// namespace of written files, and files read back must use the same one.
        /// </summary>
        private static XmlSerializer xml = new XmlSerializer(typeof(UploadJob), "http://www.garrania.example/schemas/uploadjob");
        #region Elements related to job target

        public string TargetApiBase { get; set; }

        public string TenantID { get; set; } //  "Organisation"

        public string TenantSlug { get; set; }

        public int AssetID { get; set; } = -1;

        public string AssetName { get; set; }

        public int ModelID { get; set; } = -1;

        public string ModelName { get; set; }

        #endregion Elements related to job target

        #region Folder related elements

        public string RootDirectory { get; set; }

        #endregion Folder related elements

        #region File related elements

        public ModelFile ModelFile { get; set; }

        public List<DocumentFile> Documents { get; set; } = new List<DocumentFile>();

        #endregion File related elements

        #region Other things

        /// <summary>
        /// Local time at construction; a deserialized job gets the stored value instead.
        /// </summary>
        public DateTime CreatedOn { get; set; } = DateTime.Now;

        #endregion Other things

        #region Serialisation

        private void Serialize(Stream stream)
        {
            xml.Serialize(stream, this);
        }

        private static UploadJob Deserialize(Stream source)
        {
            return xml.Deserialize(source) as UploadJob;
        }

        public static UploadJob Open(string file)
        {
            using (var stream = File.OpenRead(file))
            {
                var job = Deserialize(stream);
                job._path = file;
                stream.Close();
                return job;
            }
        }

        /// <summary>
        /// Saves the job to specified path. If path is not provided, it must have been provided when creating the job
        /// </summary>
        /// <param name="path"></param>
        public string Save(string path = null)
        {
            // Serializes concurrent Save calls on the same job, so two writers can't interleave
            // into one file.
            lock (_lock)
            {
                // Path order is the argument, then the path remembered by Open, then a new empty
                // temp file. The chosen path is returned but not stored, so the caller must keep
                // it when a temp file was made.
                path = path ?? _path ?? Path.GetTempFileName();
                // File.Create truncates an existing file, so each save replaces the whole job.
                using (var stream = File.Create(path))
                {
                    Serialize(stream);
                    stream.Close();
                }
                return path;
            }
        }

        /// <summary>
        /// Removes all the files and folders from the specified root directory and deletes driectory and file created in temp directory for job file
        /// </summary>
        public void CleanUp()
        {
            // RootDirectory must be set and must exist, because this enumeration sits outside any
            // try and throws otherwise. Files that can't be deleted are skipped.
            foreach (var file in Directory.EnumerateFiles(RootDirectory, "*.*", SearchOption.AllDirectories))
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception e)
                {
                }
            }

            foreach (var folder in Directory.EnumerateDirectories(RootDirectory, "*", SearchOption.AllDirectories).Reverse())
            {
                try
                {
                    // Directory.Delete without the recursive flag only removes empty folders,
                    // which is why files are deleted first and a folder's subfolders before it.
                    Directory.Delete(folder);
                }
                catch(Exception e)
                {
                }
            }

            try
            {
                Directory.Delete(RootDirectory);
            }
            catch (Exception e)
            {
            }

            // delete job config file
            if (_path != null && File.Exists(_path))
            {
                try
                {
                    File.Delete(_path);
                }
                catch (Exception e)
                {
                }
            }
        }

        #endregion Serialisation
    }
}
