using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Flex.Desktop.Common.CDE
{
    public class CdeDirectory
    {
        private static readonly Regex nameExp = new Regex("(?<name>.*?)(\\((?<count>[0-9]+)\\))?$", RegexOptions.Compiled);

        /// <summary>
        /// Cached root node
        /// </summary>
        private CdeDirectory _root = null;

        /// <summary>
        /// External id from metadata. This is the main url-compatible identifier of the folder. The only guarantee is that it is unique withing a siblings group.
        /// </summary>
        public string ExternalId { get => Metadata.ExternalId; }

        /// <summary>
        /// Path segment of the current tree node (not full directory path).
        /// </summary>
        public string PathSegment { get; protected set; }

        public CdeDirectory Root
        {
            get
            {
                if (Parent == null)
                    return this;
                var r = this;
                while (r.Parent != null)
                    r = r.Parent;
                _root = r;
                return r;
            }
        }        

        public string PathFromRoot
        {
            get
            {
                var cur = this;
                var path = cur.PathSegment;
                while (cur.Parent != null)
                {
                    cur = cur.Parent;
                    if (cur != null)
                        path = cur.PathSegment + Path.DirectorySeparatorChar + path;
                }
                return path;
            }
        }

        public IEnumerable<CdeDirectory> Find(Func<CdeDirectory, bool> predicate)
        {
            var stack = new Stack<CdeDirectory>();
            stack.Push(this);
            while (stack.Count > 0)
            {
                var node = stack.Pop();
                if (predicate(node))
                    yield return node;
                // we can freely change the children collection
                if (node.ChildrenProtected.Count > 0)
                    node.ChildrenProtected.ForEach(n => stack.Push(n));
            }
        }

        public IEnumerable<CdeDirectory> Children => ChildrenProtected;

        public CdeDirectory Parent { get; protected set; }

        public NodeMetadata Metadata { get; private set; } = new NodeMetadata();

        protected List<CdeDirectory> ChildrenProtected { get; } = new List<CdeDirectory>();

        protected CdeDirectory(string pathSegment, CdeDirectory parent, bool escapePath = true)
        {
            PathSegment = escapePath ? MakeValidName(pathSegment) : pathSegment;
            Parent = parent;
            if (parent != null)
                parent.ChildrenProtected.Add(this);
            if (!Directory.Exists(PathFromRoot))
                return;

            //load metadata
            Metadata = NodeMetadata.Deserialize(PathFromRoot)??new NodeMetadata();
            //iterate subdirectories            
            foreach (var dir in Directory.EnumerateDirectories(PathFromRoot))
            {

                // Parent constructor will add it to collection
                new CdeDirectory(dir.Split(Path.DirectorySeparatorChar).Last(), this);
                // no need to save, it is only deserialization
            }
        }

        public virtual void Save()
        {
            if (!Directory.Exists(PathFromRoot))
                Directory.CreateDirectory(PathFromRoot);
            Metadata.Serialize(PathFromRoot);
        }

        public string[] GetFiles()
        {
            if (!Directory.Exists(PathFromRoot))
                return new string[0];
            return Directory.EnumerateFiles(PathFromRoot).Where(f => !new FileInfo(f).Attributes.HasFlag(FileAttributes.Hidden)).ToArray();
        }

        private static void GetNameAndCount(string name, out string namePart, out int? count)
        {
            var m = nameExp.Match(name); // this will never fail
            namePart = m.Groups["name"].Value;
            var countText = m.Groups["count"].Value;
            if (string.IsNullOrWhiteSpace(countText))
                count = null;
            else
                count = int.Parse(countText);
        }

        public CdeDirectory GetOrCreateChild(string externalId, string name, CdeDirectoryType type)
        {
            var child = GetOrCreateChildInternal(externalId, name);
            child.Metadata.DirectoryType = type;
            return child;
        }

        private CdeDirectory GetOrCreateChildInternal(string externalId, string name)
        {
            name = MakeValidName(name);
            // has exactly the same id and name use it
            var existingById = Children.FirstOrDefault(c => string.Equals(c.ExternalId, externalId, StringComparison.Ordinal));
            if (existingById != null)
            {
                if (string.Equals(name, existingById.PathSegment, StringComparison.CurrentCultureIgnoreCase))
                    return existingById; // they are exactly same
                // does name conflict?
                if (Children.Any(c => !ReferenceEquals(c, existingById) &&
                    string.Equals(c.PathSegment, name, StringComparison.CurrentCultureIgnoreCase)))
                {
                    // create a unique name upon the existing one
                    GetNameAndCount(existingById.PathSegment, out var namePart, out var count);
                    if (!string.Equals(name, namePart, StringComparison.CurrentCultureIgnoreCase))
                        existingById.Rename(name);
                }
                else
                {
                    // name does not conflict, just rename it
                    existingById.Rename(name);
                }
                return existingById;
            }

            // finds an item that has same name but does not have an id assigned
            var existingByName = Children.Where(c => string.Equals(c.PathSegment, name, StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
            if (existingByName != null && string.IsNullOrWhiteSpace(existingByName.ExternalId))
            {
                existingByName.Metadata.ExternalId = externalId;
                return existingByName;
            }

            // finds an item in the same location that has same name but has different id
            if (existingByName != null)
            {
                // does name conflict?
                int i = 1;
                var uniqueName = $"{name}({i})";
                while (Children.Any(c => string.Equals(c.PathSegment, uniqueName, StringComparison.CurrentCultureIgnoreCase)))
                    uniqueName = $"{name}({++i})";
                name = uniqueName;
            }

            // level is free or name has to be changed
            var newChild = new CdeDirectory(name, this);
            newChild.Metadata.ExternalId = externalId;
            return newChild;
        }

        public static string MakeValidName(string segment)
        {
            foreach (var c in InvalidNameChars)
            {
                segment = segment.Replace(c, '_');
            }
            return segment;
        }

        /// <summary>
        /// This method has to properly rename a directory. If the rename is triggered by the user, it does not matter if it is unique.
        /// If it results in invalid path segment, the new one is generated, while keeping the original one used in metadata. It only
        /// ensures that the metadata can be found afterwards.
        /// </summary>
        /// <param name="pathSegment"></param>
        public void Rename(string pathSegment)
        {
            pathSegment = MakeValidName(pathSegment);

            // Name id the same. Do nothing
            if (string.Equals(pathSegment, PathSegment, StringComparison.CurrentCultureIgnoreCase))
                return;

            // a name that a sibling already has is numbered as below, also before the structure exists
            GetNameAndCount(pathSegment, out var namePart, out var number);
            number = number ?? 1;
            while (Parent != null && Parent.Children.Any(c => !ReferenceEquals(c, this) && string.Equals(c.PathSegment, pathSegment, StringComparison.CurrentCultureIgnoreCase)))
                pathSegment = $"{namePart}({++number})";

            // if the structure does not exist, just rename the segment
            if (!Directory.Exists(PathFromRoot))
            {
                PathSegment = pathSegment;
                return;
            }

            // if the structure exists but it is root node it is easy
            if (Parent == null)
            {
                Directory.Move(PathSegment, pathSegment);
                PathSegment = pathSegment;
                return;
            }

            // parent node exists it is the only reason why the name would be wrong
            var newPath = Path.Combine(Parent.PathFromRoot, pathSegment);
            if (Directory.Exists(newPath) || File.Exists(newPath)) // name is not free
            {
                GetNameAndCount(newPath, out var nameProvided, out var count);
                GetNameAndCount(pathSegment, out var nameFinal, out count);
                count = count ?? 1;
                while (Directory.Exists(newPath) || File.Exists(newPath))
                {
                    count = count + 1;
                    pathSegment = $"{nameFinal}({count})";
                    newPath = $"{nameProvided}({count})";
                }
            }
            
            // now we can rename it, we have validated everything before
            Directory.Move(PathFromRoot, newPath);
            PathSegment = pathSegment;
        }

        public void ForEach(Action<CdeDirectory> action)
        {
            var stack = new Stack<CdeDirectory>();
            stack.Push(this);
            while (stack.Count > 0)
            {
                var n = stack.Pop();
                action(n);
                foreach (var c in n.Children)
                {
                    stack.Push(c);
                }
            }
        }

        public CdeDirectory Get(string id)
        {
            var stack = new Stack<CdeDirectory>();
            stack.Push(this);
            while (stack.Count > 0)
            {
                var node = stack.Pop();
                if (node != null)
                {
                    if (string.Equals(node.ExternalId, id, StringComparison.Ordinal))
                        return node;
                    if (node.ChildrenProtected.Count > 0)
                        node.ChildrenProtected.ForEach(n => stack.Push(n));
                }
            }

            return null;
        }

        public IEnumerable<CdeLinkedDocument> GetLinkedDocuments()
        {
            var p = PathFromRoot;
            if (!Directory.Exists(p))
                return Enumerable.Empty<CdeLinkedDocument>();
            return Directory.EnumerateFiles(p, "*.html", SearchOption.TopDirectoryOnly).
                Select(f => CdeLinkedDocument.ReadFromHtml(f)).
                Where(f => f != null);
        }

        public void SetLinkedDocuments(IEnumerable<CdeLinkedDocument> docs)
        {
            // no need to be checked (should be already done, not considered fatal condition)
            docs = docs.Where(d => !d.IsEmpty());

            var newIds = new HashSet<string>(docs.Select(d => d.Id));

            var docsLocal = GetLinkedDocuments().ToList();
            var removedDocs = docsLocal.Where(e => !newIds.Contains(e.Id) && !string.IsNullOrWhiteSpace(e.FilePath)).ToList();
            foreach (var d in removedDocs)
            {
                if (File.Exists(d.FilePath))
                    File.Delete(d.FilePath);
            }


            foreach (var doc in docs)
            {
                // update element id, it may be the one outside
                doc.ExternalElementId = ExternalId;
                var existing = docsLocal.FirstOrDefault(d => d.Id == doc.Id);
                // if any change was done it was enough to save it, otherwise do not touch it
                if (existing == null || !existing.Equals(doc))
                {
                    string baseName = null;
                    if (!string.IsNullOrWhiteSpace(doc.Name))
                        baseName = MakeValidName(doc.Name) + ".html";
                    if (baseName == null && !string.IsNullOrWhiteSpace(doc.FilePath))
                        baseName = Path.GetFileName(doc.FilePath);
                    if (baseName == null)
                        baseName = Guid.NewGuid().ToString() + ".html";
                    if (!baseName.ToLower().EndsWith(".html"))
                        baseName = baseName + ".html";
                    //allocate file path (first try what is there)
                    var fullPath = Path.Combine(PathFromRoot, baseName);
                    
                    // a file of another document keeps its name, this one takes "name(n).html"
                    for (var i = 1; File.Exists(fullPath) && !string.Equals(existing?.FilePath, fullPath, StringComparison.InvariantCultureIgnoreCase); i++)
                        fullPath = Path.Combine(PathFromRoot, $"{Path.GetFileNameWithoutExtension(baseName)}({i}).html");
                    if (existing != null && !string.Equals(existing.FilePath, fullPath, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // the document should be moved to new location, original one must be deleted
                        if (File.Exists(existing.FilePath))
                            File.Delete(existing.FilePath);
                    }

                    doc.FilePath = fullPath;
                    doc.SaveAsHtml(fullPath);
                }
            }
        }

        private static readonly char[] InvalidNameChars = Path.GetInvalidFileNameChars();



    }
}
