/*
 * A linked document (name, description, link) kept as a standalone HTML page. SaveAsHtml writes a
 * readable page and embeds the object's own JSON in a script element with id 'data'. ReadFromHtml
 * pulls that JSON back out with a regex, deserializes it and sets FilePath to the file actually
 * read. Equals compares content and Id but not FilePath, so a caller can tell whether an existing
 * page needs rewriting.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Security;
using System.Text.RegularExpressions;

namespace Flex.Desktop.Common.CDE
{
    public class CdeLinkedDocument
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Link { get; set; }

        /// <summary>
        /// Every new instance gets a fresh GUID; when read back from HTML, the Id stored in the
        /// JSON replaces it.
        /// </summary>
        public string Id { get; set; } = System.Guid.NewGuid().ToString();

        public string ExternalElementId { get; set; }

        public string FilePath { get; set; }

        /// <summary>
        /// FilePath is left out, so the same document stored at another path still counts as equal;
        /// Id is included, which keeps this consistent with GetHashCode.
        /// </summary>
        public override bool Equals(object obj)
        {
            var doc = obj as CdeLinkedDocument;
            if (doc == null)
                return false;
            return
                string.Equals(Name, doc.Name, StringComparison.Ordinal) &&
                string.Equals(Description, doc.Description, StringComparison.Ordinal) &&
                string.Equals(Link, doc.Link, StringComparison.Ordinal) &&
                string.Equals(Id, doc.Id, StringComparison.Ordinal) &&
                string.Equals(ExternalElementId, doc.ExternalElementId, StringComparison.Ordinal);
        }

        /// <summary>
        /// A document with only Id or ExternalElementId set counts as empty.
        /// </summary>
        public bool IsEmpty()
        {
            return string.IsNullOrWhiteSpace(Name) && string.IsNullOrWhiteSpace(Description) && string.IsNullOrWhiteSpace(Link);
        }

        /// <summary>
        /// Hashes Id alone, so Id must not be null here.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }

        private static CdeLinkedDocument Deserialize (string data)
        {
            var serializer = JsonSerializer.CreateDefault();            
            using (var sr = new StringReader(data))
            {   
                return serializer.Deserialize(sr, typeof(CdeLinkedDocument)) as CdeLinkedDocument;
            }
        }

        private string Serialize()
        {
            var serializer = JsonSerializer.CreateDefault();
            // escapes < and > too, so no text of the document can close the script block it is written in
            serializer.StringEscapeHandling = StringEscapeHandling.EscapeHtml;
            using (var sw = new StringWriter())
            {
                serializer.Serialize(sw, this);
                return sw.ToString();
            }
        }

        /// <summary>
        /// Lazily matches the text between the exact single-quoted marker that SaveAsHtml writes
        /// and the first closing script tag; Singleline lets the match span line breaks.
        /// </summary>
        private static readonly Regex dataRegex = new Regex("id='data'>(?<data>.*?)</script>", RegexOptions.Compiled | RegexOptions.Singleline);

        public static CdeLinkedDocument ReadFromHtml(string file)
        {
            var content = File.ReadAllText(file);

            // With no match the group value is empty, so a page not written by SaveAsHtml yields
            // null below.
            var alldata = dataRegex.Match(content).Groups["data"].Value ?? ""; // get something at least
            alldata = alldata.Trim();
            if (string.IsNullOrWhiteSpace(alldata))
                return null;
            var doc = Deserialize(alldata);
            // The file's actual location replaces any FilePath stored in the JSON.
            doc.FilePath = file;
            return doc;
        }

        public void SaveAsHtml(string file)
        {
            // SecurityElement.Escape turns <, >, &, quotes and apostrophes into entities, so these
            // values can sit in element text and inside the single-quoted href.
            var name = SecurityElement.Escape(Name ?? "");
            var desc = SecurityElement.Escape(Description ?? "");

            var link = SecurityElement.Escape(Link ?? "");

            if (!string.IsNullOrWhiteSpace(link) && !link.ToLowerInvariant().StartsWith("http"))
            {
                link = "http://" + link;
            }

            // The JSON carries the raw, unescaped fields, including FilePath; only the
            // HTML-escaped copies go into the visible markup.
            var data = Serialize();

            // CreateText replaces any existing file at this path.
            using (var fs = File.CreateText(file))
            {

            
                fs.WriteLine("<!DOCTYPE html>");
                fs.WriteLine("<html>");
                fs.WriteLine("  <head>");
                fs.WriteLine("    <meta charset='UTF-8'>");
                fs.WriteLine("    <title>" + name + "</title>");
                fs.WriteLine("    <script type='application/json' id='data'>");
                fs.WriteLine("      " + data);
                fs.WriteLine("    </script>");
                fs.WriteLine("    <style>");
                fs.Write(
@"      body {
          width: 210mm;
          margin-left: auto;
          margin-right: auto;
          box-shadow: 0 0 5px lightgray;
          padding: 20mm;
          height: 297mm;
          font-family: Arial, Helvetica, sans-serif;
          margin-top: 10mm;
      }
");
                fs.WriteLine("    </style>");                
                fs.WriteLine("  </head>");
                fs.WriteLine("  <body>");
                fs.WriteLine("    <div>");
                if (string.IsNullOrWhiteSpace(Name))
                {
                    fs.WriteLine("      <h1>🔗 No name </h1>");
                }
                else
                {
                    fs.WriteLine("      <h1>🔗 " + name + "</h1>");
                }
                if (!string.IsNullOrWhiteSpace(Description))
                {
                    fs.WriteLine("      <p>");
                    fs.WriteLine("        " + desc);
                    fs.WriteLine("      </p>");
                }
                // The visible link section tests the escaped value, while the description section
                // above tests the raw Description.
                if (!string.IsNullOrWhiteSpace(link))
                {
                    fs.WriteLine("      <p>");
                    fs.WriteLine("        <a href='" + link + "'>");
                    fs.WriteLine("          " + link);
                    fs.WriteLine("        </a>");
                    fs.WriteLine("      </p>");
                }
                else
                {
                    fs.WriteLine("      <p>");
                    fs.WriteLine("          No link provided");
                    fs.WriteLine("      </p>");
                }               
                fs.WriteLine("    </div>");
                fs.WriteLine("  </body>");
                fs.WriteLine("</html>");
            }
        }
    }
}
