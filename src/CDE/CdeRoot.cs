/*
 * Root of the directory tree, whose PathSegment is the root path itself and is taken unescaped;
 * the base constructor loads metadata and subfolders from disk. The constructor binds the folder
 * to one external id and throws for a folder already tied to another. Save writes the metadata of
 * every node, each parent before its children, then sets the folder icon.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Flex.Desktop.Common.CDE
{
    public class CdeRoot: CdeDirectory
    {
                
        public CdeRoot(string root, string externalId) : base(root, null, false)
        {
            if (string.IsNullOrWhiteSpace(Metadata.ExternalId))
                Metadata.ExternalId = externalId;
            else if (! string.Equals(Metadata.ExternalId, externalId, StringComparison.InvariantCultureIgnoreCase))
            {
                throw new Exception("This folder has already been initialized for other model.");
            }
        }

        public void SetRootPath(string directory)
        {
            this.PathSegment = directory;
        }
               
        public override void Save()
        {
            base.Save();
            var stack = new Stack<CdeDirectory>(ChildrenProtected);
            while (stack.Count > 0)
            {
                var n = stack.Pop();
                n.Save();
                foreach (var c in n.Children)
                {
                    stack.Push(c);
                }
            }

            FolderIconHelper.CreateFolderIcon(PathSegment);
        }
    }
}
