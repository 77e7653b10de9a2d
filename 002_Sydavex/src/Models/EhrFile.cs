/*
 * Describes a file attached to a health record and prepares it for display. The extension taken
 * from FileName decides how the file is shown: as an image for jpg, png and bmp, or as text for
 * txt and xml. FileData holds the content as base64 and is decoded again on every read of
 * FileImageSource or FileText. The text getters fall back to "--" for missing values.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Xamarin.Forms;

namespace Sydavex.Models
{
    public class EhrFile
    {
        public DateTime? CreatedAt { get; set; }

        public string FileDescription { get; set; }

        public string FileName { get; set; }

        public int? FileTypeId { get; set; }

        public bool? IsRemovable { get; set; }

        public long? EhrFileId { get; set; }

        public long? EhrId { get; set; }

        public string EhrTypeName { get; set; }

        public Guid? PersonId { get; set; }

        public bool? UserInd { get; set; }

        public string FileData { get; set; }

        public string SourceText { get { return "Source: " + (!string.IsNullOrEmpty(this.EhrTypeName) ? this.EhrTypeName : "--"); } }

        /// <summary>
        /// Formats the creation date with a fixed month/day/year pattern, or gives "Added: --" when
        /// CreatedAt has no value.
        /// </summary>
        public string FileAddedDateText { get { return "Added: " + (this.CreatedAt.HasValue ? this.CreatedAt.Value.ToString("MM/dd/yyyy") : "--"); } }

        public string FileNameText { get { return !string.IsNullOrEmpty(FileName) ? FileName : "--"; } }

        public string FileDescriptionText { get { return !string.IsNullOrEmpty(FileDescription) ? FileDescription : "--"; } }

        public string FileNameDetailText { get { return "Name: " + (!string.IsNullOrEmpty(FileName) ? FileName : "--"); } }

        public string FileDescriptionDetailText { get { return "Description: " + (!string.IsNullOrEmpty(FileDescription) ? FileDescription : "--"); } }

        public string FileCreatedAtDetailText { get { return "Created: " + (this.CreatedAt.HasValue ? this.CreatedAt.Value.ToString("MM/dd/yyyy") : "--"); } }

        /// <summary>
        /// Takes everything after the last dot and lowercases it, so "Scan.PNG" gives "png". With
        /// no dot, LastIndexOf returns -1, the start becomes 0, and the whole lowercased name is
        /// returned.
        /// </summary>
        public string FileExtension { get { return FileName.Substring(FileName.LastIndexOf(".") + 1).ToLower(); } }

        public bool IsImageViewVisible
        {
            get
            {
                if (FileExtension == "jpg" || FileExtension == "png" || FileExtension == "bmp")
                {
                    return true;
                }
                return false;
            }
        }

        public bool IsTextViewVisible
        {
            get
            {
                if (FileExtension == "txt" || FileExtension == "xml")
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// For image extensions, returns a stream-backed source whose factory decodes FileData each
        /// time the stream is opened. Empty content goes through the implicit string-to-ImageSource
        /// conversion, and non-image files get null.
        /// </summary>
        public ImageSource FileImageSource
        {
            get
            {
                if (IsImageViewVisible)
                {
                    if (string.IsNullOrEmpty(FileData))
                    {
                        return string.Empty;
                    }
                    return ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(FileData)));
                }
                return null;
            }
        }

        public string FileText
        {
            get
            {
                // Stays empty for any extension that is not txt or xml, and while the content is
                // not loaded.
                string text = string.Empty;
                if (IsTextViewVisible && FileData != null)
                {
                    if (FileExtension == "txt")
                    {
                        byte[] data = Convert.FromBase64String(FileData);
                        text = Encoding.UTF8.GetString(data);
                    }
                    else if (FileExtension == "xml")
                    {
                        byte[] data = Convert.FromBase64String(FileData);
                        string decodedString = Encoding.UTF8.GetString(data);
                        XmlDocument doc = new XmlDocument();
                        // Clearing the resolver stops the parser from loading any external DTD or
                        // entity the document refers to.
                        doc.XmlResolver = null;
                        doc.LoadXml(decodedString);
                        // Joins the inner text of each direct child of the root, each followed by
                        // one space, so "<r><a>x</a><b>y</b></r>" gives "x y ".
                        foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                        {
                            text = text + node.InnerText + " ";
                        }
                    }
                }
                return text;
            }
        }
    }
}
