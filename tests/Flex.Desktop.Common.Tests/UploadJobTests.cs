/*
 * Tests that an upload job keeps every value through a save to an XML file and a reopen. They also
 * check that saving without a path reuses the file the job was opened from, or else picks a temp
 * file, and that cleanup deletes both the working folder and the job file. Each test builds a job,
 * saves it, reopens it through UploadJob.Open, and then checks the reopened copy or the disk.
 */
using System;
using System.IO;
using Flex.Desktop.Common.Upload;
using Xunit;

namespace Flex.Desktop.Common.Tests
{
    public class UploadJobTests
    {
        [Fact]
        public void SaveAndOpen_RoundTripEveryProperty()
        {
            var job = new UploadJob
            {
                TargetApiBase = "http://127.0.0.1:48218/api",
                TenantID = "tenant-1",
                TenantSlug = "acme",
                AssetID = 7,
                AssetName = "Site",
                ModelID = 9,
                ModelName = "Model",
                RootDirectory = "/work/model",
                CreatedOn = new DateTime(2026, 1, 2, 3, 4, 5),
                ModelFile = new ModelFile { Name = "model.rvt", FilePath = "/work/model.rvt", UploadFinished = true }
            };
            // Two associated entities make the round trip cover a list with more than one entry
            // and check that their order is kept.
            job.Documents.Add(new DocumentFile { Name = "spec.html", FilePath = "/work/spec.html", ExternalId = "doc-1", AssociatedToEntities = { "wall-1", "wall-2" } });
            var path = Path.Combine(TestSupport.NewTempDir(), "job.xml");

            // Save returns the path it wrote to, so with an explicit path it must hand back that
            // same path.
            Assert.Equal(path, job.Save(path));
            var read = UploadJob.Open(path);

            Assert.Equal(("http://127.0.0.1:48218/api", "tenant-1", "acme", 7, "Site", 9, "Model", "/work/model", job.CreatedOn),
                (read.TargetApiBase, read.TenantID, read.TenantSlug, read.AssetID, read.AssetName, read.ModelID, read.ModelName, read.RootDirectory, read.CreatedOn));
            // The test never sets the Ids, so it compares them against the original job's values:
            // whatever Id each file held must come back unchanged.
            Assert.Equal((job.ModelFile.Id, "model.rvt", "/work/model.rvt", true),
                (read.ModelFile.Id, read.ModelFile.Name, read.ModelFile.FilePath, read.ModelFile.UploadFinished));
            var document = Assert.Single(read.Documents);
            Assert.Equal((job.Documents[0].Id, "spec.html", "/work/spec.html", "doc-1", "wall-1,wall-2"),
                (document.Id, document.Name, document.FilePath, document.ExternalId, string.Join(",", document.AssociatedToEntities)));
            // Checks the layout on disk: each entity is written as its own ExternalId element
            // inside AssociatedToEntities, with any whitespace allowed between them.
            Assert.Matches(@"<AssociatedToEntities>\s*<ExternalId>wall-1</ExternalId>\s*<ExternalId>wall-2</ExternalId>\s*</AssociatedToEntities>", File.ReadAllText(path));
        }

        [Fact]
        public void Save_WithoutPath_RewritesTheOpenedFileElseATempFile()
        {
            var fresh = new UploadJob { ModelName = "first" };
            // The job has no path and was never opened, so Save falls back to a file under the
            // system temp folder.
            var tempPath = fresh.Save();
            Assert.StartsWith(Path.GetTempPath(), tempPath);

            var opened = UploadJob.Open(tempPath);
            opened.ModelName = "second";
            // A job read through Open remembers its source, so a path-less Save writes back there
            // instead of making a new temp file.
            Assert.Equal(tempPath, opened.Save());
            Assert.Equal("second", UploadJob.Open(tempPath).ModelName);
            File.Delete(tempPath);
        }

        [Fact]
        public void CleanUp_RemovesTheWorkingFolderAndTheJobFile()
        {
            var root = TestSupport.NewTempDir();
            // A nested folder holding a file means cleanup must remove a non-empty tree, not just
            // an empty directory.
            Directory.CreateDirectory(Path.Combine(root, "Level 1", "Wall 7"));
            File.WriteAllText(Path.Combine(root, "Level 1", "Wall 7", "spec.html"), "spec");
            File.WriteAllText(Path.Combine(root, "model.rvt"), "model");
            var jobPath = new UploadJob { RootDirectory = root }.Save(Path.Combine(TestSupport.NewTempDir(), "job.xml"));

            // Cleanup runs on the reopened job, so both RootDirectory and the job file's own path
            // must come from what Open read.
            UploadJob.Open(jobPath).CleanUp();

            Assert.False(Directory.Exists(root));
            Assert.False(File.Exists(jobPath));
        }
    }
}
