/*
 * Base upload entry holding a file's name, path, completion flag and string id.
 */
using System;

namespace Flex.Desktop.Common.Upload
{
    public class UploadFile
    {
        #region Identity

        /// <summary>
        /// Each new instance gets a fresh GUID string; deserialization replaces it with the stored
        /// value.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString().ToLower();

        #endregion Identity

        #region File related elements

        public string Name { get; set; }

        public string FilePath { get; set; }

        public bool UploadFinished { get; set; }

        #endregion File related elements
    }
}
