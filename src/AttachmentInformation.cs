/*
 * Turns the header fields of one attachment part into a content type, a transfer-encoding flag and
 * a filename. The dictionary constructor reads only the content-type, content-transfer-encoding
 * and content-disposition entries. Anything missing keeps its default: unknown type, no encoding
 * flag and a null filename. The other constructor sets only the name, and the offset and
 * line-count fields are not assigned in this type.
 */
using System;
using System.Collections.Generic;

namespace Relativity.RSMF
{
    internal class AttachmentInformation: IAttachmentInformation
    {
        #region Private and Internal
        internal long BeginOffset;
        internal int NumberOfLines;

        public RSMFChoices.ContentTypeChoices ContentType { get; private set; }
        /// <summary>
        /// At most one of these two flags ends up true, because base64 is tested first and
        /// quoted-printable only in the else branch.
        /// </summary>
        internal bool IsBase64Encoded { get; private set; }
        internal bool IsQuotedPrintable { get; private set; }

        public string Filename { get; private set; }

        internal AttachmentInformation(string filename)
        {
            this.Filename = filename;
        }

        internal AttachmentInformation(Dictionary<String, String> hdr)
        {
            if (hdr.ContainsKey("content-type"))
            {
                string content_type_hdr = hdr["content-type"];
                // Spaces, semicolons, colons and quotes all split the value, so text/plain;
                // charset="utf-8" yields the tokens text/plain, charset= and utf-8, and only the
                // first token is matched below.
                var ctt = content_type_hdr.Split(new char[] { ' ', ';', ':', '\"' }, StringSplitOptions.RemoveEmptyEntries);
                var content_type = new List<string>(ctt);
                // Only these media types are recognized; anything else, such as image/png,
                // becomes unknown.
                switch (content_type[0].ToLower())
                {
                    case "text/plain":
                        ContentType = RSMFChoices.ContentTypeChoices.text;
                        break;
                    case "image/jpg":
                    case "image/jpeg":
                        ContentType = RSMFChoices.ContentTypeChoices.image;
                        break;
                    case "application/zip":
                        ContentType = RSMFChoices.ContentTypeChoices.application;
                        break;
                    default:
                        ContentType = RSMFChoices.ContentTypeChoices.unknown;
                        break;
                }
            }
            if (hdr.ContainsKey("content-transfer-encoding"))
            {
                // The value is lowercased and matched by substring, so Base64, or base64 with
                // other text around it, still sets the flag.
                string transfer_encoding_hdr = hdr["content-transfer-encoding"].ToLower();
                if (transfer_encoding_hdr.Contains("base64"))
                    IsBase64Encoded = true;
                else if (transfer_encoding_hdr.Contains("quoted-printable"))
                    IsQuotedPrintable = true;
            }
            if (hdr.ContainsKey("content-disposition"))
            {
                string content_disposition_hdr = hdr["content-disposition"];
                // Without a quote right after filename=, the name runs to the next semicolon and
                // is trimmed, so attachment; filename=report.zip; size=10 yields report.zip.
                int posf = content_disposition_hdr.IndexOf("filename=");
                if (posf != -1)
                {
                    // Only a quote right after "filename=" opens a quoted name.
                    int firstq = content_disposition_hdr.IndexOf("\"", posf);
                    if (firstq == posf + "filename=".Length)
                    {
                        int secondq = content_disposition_hdr.IndexOf("\"", firstq + 1);
                        if (secondq == -1)
                            throw new RSMFLibraryException("The filename parameter of the Content-Disposition header of an attachment in the rsmf file does not contain a closing double quote character.");

                        // For attachment; filename="a b.jpg" the text between the two quotes, a
                        // b.jpg, is kept as is, including its space.
                        this.Filename = content_disposition_hdr.Substring(firstq + 1, secondq - firstq - 1);
                    }
                    else
                        this.Filename = content_disposition_hdr.Substring(posf + "filename=".Length).Split(';')[0].Trim();
                }
            }
        }
        #endregion
    }
}
