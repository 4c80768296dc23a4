/*
 * Shows the library from a caller's side: logging, the assembly resolver, a CDE folder tree with a
 * linked document, an upload job saved and read back, and the update check.
 */
using System;
using System.IO;
using System.Linq;
using Flex.Desktop.Common;
using Flex.Desktop.Common.CDE;
using Flex.Desktop.Common.Upload;

namespace Example
{
    /// <summary>
    /// Main: without a folder argument, it prints usage and exits with code 1 before the logger or
    /// the resolver is set up; otherwise it runs each step in turn and returns 0.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: Example.exe <folder> [model-id]");
                return 1;
            }
            // The folder is made absolute, so the CDE root and the job's RootDirectory hold the
            // same full path whatever the working directory is.
            var folder = Path.GetFullPath(args[0]);
            var modelId = args.Length > 1 ? args[1] : "example-model";

            // Logging and the assembly resolver are set up before any CDE, upload or version call
            // is made.
            Constants.SetUpLogger("example");
            DependencyManager.Initialise();

            var root = new CdeRoot(folder, modelId);
            var level = root.GetOrCreateChild("level-1", "Level 1", CdeDirectoryType.ORGANIZATIONAL);
            var wall = level.GetOrCreateChild("wall-7", "Wall 7", CdeDirectoryType.ELEMENT_CONTAINER);
            // Save writes the folders to disk, and the tests show that a node created but not
            // saved has no folder yet. Saving first means the wall's folder exists when
            // SetLinkedDocuments writes its document file there.
            root.Save();
            wall.SetLinkedDocuments(new[] { new CdeLinkedDocument { Id = "doc-1", Name = "Datasheet", Link = "example.com/datasheet" } });

            Console.WriteLine("CDE tree:");
            root.ForEach(d => Console.WriteLine($"  {d.PathFromRoot}  [{d.ExternalId}]"));

            // The document read back carries the FilePath that SetLinkedDocuments gave it, and the
            // job records that path for upload.
            var document = wall.GetLinkedDocuments().First();
            var job = new UploadJob { RootDirectory = folder, ModelName = modelId, ModelFile = new ModelFile { Name = modelId } };
            // The document is tied to the wall through the wall's ExternalId, "wall-7".
            job.Documents.Add(new DocumentFile { Name = document.Name, FilePath = document.FilePath, ExternalId = document.Id, AssociatedToEntities = { wall.ExternalId } });
            // Save returns the path it wrote, and Open reads the job back from that path.
            var jobPath = job.Save(Path.Combine(Constants.JobsDir, modelId + ".xml"));

            var read = UploadJob.Open(jobPath);
            Console.WriteLine($"Job {jobPath}: model {read.ModelName}, root {read.RootDirectory}, created {read.CreatedOn}");
            foreach (var d in read.Documents)
                Console.WriteLine($"  document {d.Name} ({d.ExternalId}) {d.FilePath} -> {string.Join(", ", d.AssociatedToEntities)}");

            // .Result blocks until the check ends. The tests show that a network error gives false
            // rather than an exception.
            var updateAvailable = VersionService.CheckForUpdate().Result;
            Console.WriteLine($"Version {VersionService.CurrentVersion}, latest {VersionService.LatestVersion}, update available: {updateAvailable}");
            return 0;
        }
    }
}
