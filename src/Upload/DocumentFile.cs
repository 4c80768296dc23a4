/*
 * Upload entry for a document. It adds an external id and the ids of linked entities to the shared
 * file fields.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Flex.Desktop.Common.Upload
{
    public class DocumentFile : UploadFile
    {
        #region File related elements

        public string ExternalId { get; set; }

        #endregion File related elements

        #region Object relations

        /// <summary>
        /// Serialized as a wrapper element with one ExternalId element per id.
        /// </summary>
        [XmlArrayItem("ExternalId")]
        public List<string> AssociatedToEntities { get; set; } = new List<string>();

        #endregion Object relations
    }
}
