/*
 * Exercises the CDE folder tree on real temporary folders. It covers saving a CdeRoot and loading
 * it back, lookup and traversal, and how GetOrCreateChild reuses, renames, adopts and numbers
 * child folders. It also covers renaming roots and nodes, linked documents written as HTML files,
 * and the folder icon's Desktop.ini. Most tests build a tree with GetOrCreateChild and call Save
 * so that folders exist on disk. They then check both the objects and the file system.
 */
using System;
using System.IO;
using System.Linq;
using Flex.Desktop.Common.CDE;
using Xunit;

namespace Flex.Desktop.Common.Tests
{
    public class CdeTests
    {
        [Fact]
        public void SavedTree_LoadsBackWithIdsAndTypes()
        {
            var dir = TestSupport.NewTempDir();
            var root = new CdeRoot(dir, "model-1");
            root.GetOrCreateChild("level-1", "Level 1", CdeDirectoryType.ORGANIZATIONAL)
                .GetOrCreateChild("wall-7", "Wall 7", CdeDirectoryType.ELEMENT_CONTAINER);
            root.Save();

            // Loading with "MODEL-1" finds the tree saved as "model-1", so the model id matches
            // regardless of case. The stored id, not the one given, becomes the root's ExternalId,
            // and a different id throws.
            var loaded = new CdeRoot(dir, "MODEL-1");
            var wall = loaded.Get("wall-7");

            // PathFromRoot is built from the display names, not the ids: "Level 1" then "Wall 7".
            Assert.Equal(Path.Combine(dir, "Level 1", "Wall 7"), wall.PathFromRoot);
            Assert.Equal(CdeDirectoryType.ELEMENT_CONTAINER, wall.Metadata.DirectoryType);
            Assert.Equal(CdeDirectoryType.ORGANIZATIONAL, wall.Parent.Metadata.DirectoryType);
            Assert.Equal(("level-1", "model-1"), (wall.Parent.ExternalId, wall.Root.ExternalId));
            Assert.Throws<Exception>(() => new CdeRoot(dir, "model-2"));
        }

        [Fact]
        public void Traversal_FindsVisitsAndListsVisibleFiles()
        {
            var root = new CdeRoot(TestSupport.NewTempDir(), "model-1");
            var level = root.GetOrCreateChild("level-1", "Level 1", CdeDirectoryType.ORGANIZATIONAL);
            var wall = level.GetOrCreateChild("wall-7", "Wall 7", CdeDirectoryType.ELEMENT_CONTAINER);
            var door = level.GetOrCreateChild("door-2", "Door 2", CdeDirectoryType.ELEMENT_CONTAINER);
            // Before Save the wall has no folder, and GetFiles gives an empty result rather than
            // throwing.
            Assert.Empty(wall.GetFiles());
            root.Save();
            File.WriteAllText(Path.Combine(wall.PathFromRoot, "notes.txt"), "notes");

            // Only the file written after Save is listed, even though Save has already written the
            // folder.
            Assert.Equal(new[] { Path.Combine(wall.PathFromRoot, "notes.txt") }, wall.GetFiles());
            // Find searches below the first level too, so both containers under the level are
            // found. The results are sorted because their order is not relied on.
            Assert.Equal(new[] { "door-2", "wall-7" }, root.Find(d => d.Metadata.DirectoryType == CdeDirectoryType.ELEMENT_CONTAINER).Select(d => d.ExternalId).OrderBy(i => i));
            var visited = 0;
            root.ForEach(d => visited++);
            // ForEach visits the root as well, so root, level, wall and door make 4.
            Assert.Equal(4, visited);
            Assert.Same(door, root.Get("door-2"));
            Assert.Null(root.Get("window-1"));
        }

        [Fact]
        public void GetOrCreateChild_ReusesRenamesAdoptsAndNumbers()
        {
            var dir = TestSupport.NewTempDir();
            Directory.CreateDirectory(Path.Combine(dir, "Loose"));
            var root = new CdeRoot(dir, "model-1");
            var level = root.GetOrCreateChild("level-1", "Level 1", CdeDirectoryType.ORGANIZATIONAL);
            root.GetOrCreateChild("roof-1", "Roof", CdeDirectoryType.ORGANIZATIONAL);
            root.Save();

            // The same id always returns the same node. A case-only change keeps it, a new name
            // moves its folder to "Ground", and a name held by the sibling "Roof" becomes
            // "Roof(2)".
            Assert.Same(level, root.GetOrCreateChild("level-1", "level 1", CdeDirectoryType.ORGANIZATIONAL));
            Assert.Same(level, root.GetOrCreateChild("level-1", "Ground", CdeDirectoryType.ORGANIZATIONAL));
            Assert.True(Directory.Exists(Path.Combine(dir, "Ground")));
            Assert.Same(level, root.GetOrCreateChild("level-1", "Roof", CdeDirectoryType.ORGANIZATIONAL));
            Assert.Equal("Roof(2)", level.PathSegment);

            // "Loose" existed on disk before the root was made, so it loads as a child.
            // GetOrCreateChild with that name adopts it and sets the id "loose-1" on it.
            var loose = root.Children.Single(c => c.PathSegment == "Loose");
            Assert.Same(loose, root.GetOrCreateChild("loose-1", "Loose", CdeDirectoryType.ORGANIZATIONAL));
            Assert.Equal("loose-1", loose.ExternalId);
            // Once "Loose" is adopted, another id asking for the same name gets a new folder. A
            // newly created child is numbered "(1)", while a renamed one is numbered "(2)".
            var other = root.GetOrCreateChild("loose-2", "Loose", CdeDirectoryType.ELEMENT_CONTAINER);
            Assert.Equal(("Loose(1)", "loose-2", CdeDirectoryType.ELEMENT_CONTAINER), (other.PathSegment, other.ExternalId, other.Metadata.DirectoryType));

            var wall = root.GetOrCreateChild("wall-1", "Wall", CdeDirectoryType.ELEMENT_CONTAINER);
            root.GetOrCreateChild("window-1", "Window", CdeDirectoryType.ELEMENT_CONTAINER);
            // Unsaved nodes are numbered the same way on rename: wall becomes "Window(2)".
            Assert.Same(wall, root.GetOrCreateChild("wall-1", "Window", CdeDirectoryType.ELEMENT_CONTAINER));
            Assert.Equal("Window(2)", wall.PathSegment);
        }

        [Fact]
        public void Rename_MovesRootsAndSavedNodesButOnlyRenamesUnsavedOnes()
        {
            var rootName = "cde-root-" + Guid.NewGuid().ToString("N");
            // The root name is relative, so its folder is made under the current directory, and
            // the test deletes it at the end.
            var root = new CdeRoot(rootName, "model-1");
            var saved = root.GetOrCreateChild("a", "A", CdeDirectoryType.ORGANIZATIONAL);
            root.GetOrCreateChild("b", "B", CdeDirectoryType.ORGANIZATIONAL);
            root.Save();
            var unsaved = root.GetOrCreateChild("c", "C", CdeDirectoryType.ORGANIZATIONAL);

            // Renaming an unsaved node only changes its PathSegment; no folder is created.
            unsaved.Rename("D");
            Assert.Equal("D", unsaved.PathSegment);
            Assert.False(Directory.Exists(unsaved.PathFromRoot));
            // A saved node is moved on disk, and because "B" is held by a sibling it becomes
            // "B(2)".
            saved.Rename("B");
            Assert.Equal("B(2)", saved.PathSegment);
            Assert.True(Directory.Exists(saved.PathFromRoot));

            // Renaming the root moves the whole saved tree, including the renamed "B(2)".
            root.Rename(rootName + "-renamed");
            Assert.True(Directory.Exists(Path.Combine(rootName + "-renamed", "B(2)")));
            Assert.False(Directory.Exists(rootName));
            Directory.Delete(rootName + "-renamed", true);
        }

        [Fact]
        public void LinkedDocuments_RoundTripEscapedAndFollowChanges()
        {
            var root = new CdeRoot(TestSupport.NewTempDir(), "model-1");
            var wall = root.GetOrCreateChild("wall-7", "Wall 7", CdeDirectoryType.ELEMENT_CONTAINER);
            root.Save();
            // The name, description and link hold characters that HTML and URLs need escaped. The
            // ExternalElementId does not match the wall.
            var spec = new CdeLinkedDocument { Name = "Spec <A&B>", Description = "Fire rating </script>", Link = "example.com/spec?a=1&b=2", ExternalElementId = "elsewhere" };
            var sheet = new CdeLinkedDocument { Name = "Sheet", Link = "https://example.com/sheet" };
            var sheetCopy = new CdeLinkedDocument { Name = "Sheet", Link = "https://example.com/sheet-copy" };

            // Four documents go in, one of them empty and two sharing the name "Sheet", and three
            // are read back.
            wall.SetLinkedDocuments(new[] { spec, sheet, sheetCopy, new CdeLinkedDocument() });

            var read = wall.GetLinkedDocuments().ToList();
            Assert.Equal(3, read.Count);
            Assert.Equal(spec, read.Single(d => d.Id == spec.Id));
            // The stored ExternalElementId is the wall's id, not the "elsewhere" that was given.
            Assert.Equal("wall-7", read.Single(d => d.Id == spec.Id).ExternalElementId);
            // spec.FilePath is never set by the test, so SetLinkedDocuments fills it in on the
            // objects it is given.
            var html = File.ReadAllText(spec.FilePath);
            Assert.Contains("<title>Spec &lt;A&amp;B&gt;</title>", html);
            Assert.Contains("<a href='http://example.com/spec?a=1&amp;b=2'>", html);

            // Text appended to the sheet's file survives the next write, so an unchanged document
            // keeps its file. Renaming spec removes its old file.
            File.AppendAllText(sheet.FilePath, "<!-- untouched -->");
            var oldSpecPath = spec.FilePath;
            spec.Name = "Specification";
            wall.SetLinkedDocuments(new[] { spec, sheet });
            Assert.Contains("untouched", File.ReadAllText(sheet.FilePath));
            Assert.False(File.Exists(oldSpecPath));
            Assert.Equal("Specification", wall.GetLinkedDocuments().Single(d => d.Id == spec.Id).Name);

            // A document left out of the list is removed.
            wall.SetLinkedDocuments(new[] { sheet });
            Assert.Equal(new[] { sheet.Id }, wall.GetLinkedDocuments().Select(d => d.Id));
        }

        [Fact]
        public void CreateFolderIcon_NamesTheUploaderElseAnIconBesideTheLibrary()
        {
            // The icon is looked up beside the library, so the test puts files there and deletes
            // them in finally.
            var libraryDir = Path.GetDirectoryName(typeof(CdeRoot).Assembly.Location);
            var uploader = Path.Combine(libraryDir, "Flex.Uploader.exe");
            var icon = Path.Combine(libraryDir, "icons", "flex.ico");
            var folder = Path.Combine(TestSupport.NewTempDir(), "model");
            try
            {
                // With neither an uploader nor an icon beside the library, nothing is created, not
                // even the folder.
                FolderIconHelper.CreateFolderIcon(folder);
                Assert.False(Directory.Exists(folder));

                Directory.CreateDirectory(Path.GetDirectoryName(icon));
                File.WriteAllText(icon, "");
                FolderIconHelper.CreateFolderIcon(folder);
                // Desktop.ini names the icon file with index 0. Once Flex.Uploader.exe exists, it
                // is named instead of the icon.
                Assert.Contains("IconResource=" + icon + ",0", File.ReadAllText(Path.Combine(folder, "Desktop.ini")));

                File.WriteAllText(uploader, "");
                FolderIconHelper.CreateFolderIcon(folder);
                Assert.Contains("IconResource=" + uploader + ",0", File.ReadAllText(Path.Combine(folder, "Desktop.ini")));
            }
            finally
            {
                File.Delete(uploader);
                Directory.Delete(Path.GetDirectoryName(icon), true);
            }
        }
    }
}
