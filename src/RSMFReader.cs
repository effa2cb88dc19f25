using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Relativity.RSMF
{
	/// <summary>
	/// Opens a RSMF file and allows access to attachments
	/// </summary>
	internal class RSMFReader : IRSMFReader
	{
		private enum ParserState
		{
			Closed, // Not used
			Open, // When first opened
			ReadHeaders, // Not used
			FinishedHeaders,
			InEMLAttachment,
			FinishedEMLAttachments,
			InZipAttachments,
			FinishedZipAttachments,
			ReadManifest,
			Done
		}

		private Dictionary<string, string> _Headers = new Dictionary<string, string>();
		private RSMFStream _Stream;
		private ParserState _State;
		private string _Filename;
		private string _BoundaryLimiter;
		private IRSMFFactory _RSMFFactory;
		private IAttachmentInformation _RSMFZipInfo;
		private List<IAttachmentInformation> _EMLAttachmentsList;
		private IAttachmentInformation _ManifestInfo;
		private List<IAttachmentInformation> _ZipAttachmentsList;
		private List<RSMFParticipant> _Participants;
		private List<RSMFConversation> _Conversations;
		private List<RSMFEvent> _Events;

		internal RSMFReader(string filename)
		{
			try {
				FileStream filestream = System.IO.File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
				_Stream = new RSMFStream(filestream);
				_State = ParserState.Open;
				_Filename = filename;

				_RSMFFactory = new RSMFFactory();
			}
			catch (Exception) {
				throw;
			}
		}

		internal RSMFReader(Stream filestream)
		{
			filestream.Seek(0, SeekOrigin.Begin);
			_Stream = new RSMFStream(filestream);
			_State = ParserState.Open;
			_RSMFFactory = new RSMFFactory();
		}

		#region IRSMFReader Interface

		public void SkipHeaders()
		{
			if (_State != ParserState.Open)
				return;

			GetRootHeader();
		}

		public Dictionary<string, string> GetHeaders()
		{
			if (_State != ParserState.Open)
				return _Headers;

			GetRootHeader();

			return _Headers;
		}

		private void GetRootHeader()
		{
			// We can have more headers and whitespace before this
			_Headers = ProcessHeaders(true);

			_State = ParserState.FinishedHeaders;

			if (_Headers.ContainsKey("content-type")) {
				string hdr = _Headers["content-type"];
				int tpos = hdr.IndexOf("boundary=");
				// We have multipart content
				if (tpos != -1) {
					// Get the adjusted beginning boundary string
					int beginquotepos = hdr.IndexOf('\"', tpos) + 1;
					if (beginquotepos == tpos + "boundary=".Length + 1) {
						int endquotepos = hdr.IndexOf('\"', beginquotepos) - 1;

						if (endquotepos >= beginquotepos)
							_BoundaryLimiter = hdr.Substring(beginquotepos, endquotepos - beginquotepos + 1);
						else
							throw new RSMFLibraryException("The boundary parameter of a content-type header in the rsmf file does not contain a closing double quote character.");
					}
					else {
						// An unquoted boundary ends where the next parameter begins.
						_BoundaryLimiter = hdr.Substring(tpos + "boundary=".Length).Split(';')[0].Trim();
					}
				}
			}
		}
		#endregion


		#region Support Methods

		/// <summary>
		/// Get all the headers within the general section of the
		/// email message
		/// </summary>
		/// <returns></returns>
		private Dictionary<string, string> ProcessHeaders(bool IsRootHeader)
		{

			Dictionary<string, string> _Headers = new Dictionary<string, string>();
			bool end = false;
			String lastAttr = "";

			while (!end) {
				string temp = _Stream.ReadLine();
				// The root header ends only at a truly empty line. Part headers also end at a
				// whitespace-only line.
				if ((temp == null)
					|| ((temp.Equals("")) || (!IsRootHeader && temp.Trim().Equals("")))) {
					end = true;
					break;
				}

				//MIME Message Bodies [RFC2045]ご」では、1 行あたり 78 文字以内と仕方をしなさいと RFC に
				//記載がある。このため、文字列を強制的に改行している場合がある。そのため、直前の行の文字列と結合する。
				if (temp.StartsWith(" ") || temp.StartsWith("\t")) {
					// Folded continuation lines are joined to the previous header with a newline
					// kept in place. A continuation before any header is dropped.
					if (lastAttr != "") _Headers[lastAttr] = _Headers[lastAttr] + " " + Environment.NewLine + temp.Trim();
				}
				else {
					int colonpos = temp.IndexOf(':');
					if (colonpos == -1) throw new RSMFLibraryException(string.Format("Expected header name to be terminated by a : character at line {0} of the RSMF file.", _Stream.LineNumber));
					// Names are lowercased, and a repeated header keeps only its last value.
					lastAttr = temp.Substring(0, colonpos).ToLower(); // Header attribute names are case insensitive
					_Headers[lastAttr] = temp.Substring(colonpos + 1).Trim();
				}
			}

			if (_Headers.ContainsKey("to")) _Headers["to"] = ReadEncodedToHeader(_Headers["to"]);
			if (_Headers.ContainsKey("x-rsmf-participants")) _Headers["x-rsmf-participants"] = ReadEncodedToHeader(_Headers["x-rsmf-participants"]);

			return _Headers;
		}

		private string ReadEncodedToHeader(string header)
		{
			// The check is case sensitive, so an upper-case "=?UTF-8?B?" word is left encoded.
			if (!header.Contains("=?utf-8?b?")) return header;

			string sPattern = @"=\?utf-8\?b\?(.*?)\?=";
			string headerText = Regex.Replace(header, sPattern, DecodeHeaderItem);

			//If all items fit on one line, then there is no need to re-format the header's text.
			string[] lines = headerText.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

			StringBuilder sb = new StringBuilder(headerText.Length);
			for (int i = 0; i < lines.Length; i++) {
				string currentLine = lines[i];
				// After decoding, a recipient may be split across folded lines. Text up to the
				// next comma is pulled back onto the current line, so each output line ends with a
				// comma except the last.
				if (!currentLine.EndsWith(", ") && !currentLine.EndsWith(",") && i < lines.Length - 1) {
					//Move email address from following line to the end of this one.
					string nextLine = lines[i + 1];
					int commaLoc = nextLine.IndexOf(",");
					if (commaLoc != -1) {
						currentLine = currentLine.TrimEnd() + nextLine.Substring(0, commaLoc + 1) + " ";
						lines[i + 1] = nextLine.Substring(commaLoc + 1).TrimStart();
					}
					else {
						currentLine = currentLine.TrimEnd() + nextLine;
						lines[i + 1] = "";
					}
				}
				if (!string.IsNullOrEmpty(currentLine))
					sb.AppendLine(currentLine);
			}

			return sb.ToString().TrimEnd();
		}

		private string DecodeHeaderItem(Match match)
		{
			string str = "";
			try {
				byte[] bytes = Convert.FromBase64String(match.Groups[1].Value);
				str = System.Text.Encoding.UTF8.GetString(bytes);
			}
			catch {
				// Words that are not valid base64 are left as they appear in the header.
				str = match.Value;
			}
			return str;
		}

		#endregion


		public void Dispose()
		{
			// A stream handed in by the caller is left open for the caller to dispose.
			if (_Filename != null)
				// Only close a file stream if we opened the file
				_Stream?.Close();
		}

		#region IRSMFReader Interface


		/// <summary>
		/// Returns a list of all attachments contained in the .eml file.
		/// </summary>
		/// <returns></returns>
		public List<IAttachmentInformation> GetAttachmentList()
		{
			// Once finished, the list is cached. Nothing rewinds the stream to read it again.
			if (_State >= ParserState.FinishedEMLAttachments)
				return this._EMLAttachmentsList;

			if (_State == ParserState.Open)
				SkipHeaders();

			// This is a single part content EML, thus return null
			if (_State == ParserState.FinishedHeaders) {
				// Returns null when there is no boundary, which means single-part content.
				if (_BoundaryLimiter == null)
					return null;

				// Move forward to the begining of the first attachment
				bool end = false;
				bool foundboundary = false;
				string temp = null;
				while ((!end) && (!foundboundary)) {
					temp = _Stream.ReadLine();
					if (temp == null) {
						// We really ran off the end here. Something is wrong if
						// we are looking for the starting boundary
						end = true;
						_State = ParserState.FinishedEMLAttachments;
						break;
					}

					if (temp.Contains(_BoundaryLimiter)) {
						foundboundary = true;
						_State = ParserState.InEMLAttachment;
					}
				}

				if (end)
					return null;
			}

			_EMLAttachmentsList = new List<IAttachmentInformation>();
			while (_State == ParserState.InEMLAttachment) {
				// We don't expect more than one line of attachment sub-headers and only want to know the filename
				Dictionary<string, string> headerinfo = ProcessHeaders(false);
				// We should now have the filename and other information

				AttachmentInformation MyAttachmentInfo = new AttachmentInformation(headerinfo);

				// Everything should be in position to read the data
				MyAttachmentInfo.BeginOffset = _Stream.BaseStream.Position;

				// Now we need to run the stream forward to the next boundary.
				// We should find the ending attachment boundary line in here
				// somewhere
				int lines = 0;
				string temp = "";
				// The loop starts with an empty string so the first ReadLine always runs. Reaching
				// end of file before a boundary means the container is truncated.
				while (!temp.Contains(_BoundaryLimiter)) {
					temp = _Stream.ReadLine();
					lines++;
					if (temp == null)
						throw new RSMFLibraryException("Expected --" + _BoundaryLimiter + " before end of the file.");
				}

				// The count includes the boundary line itself, so one is subtracted. GetAttachment
				// reads exactly this many lines from BeginOffset.
				MyAttachmentInfo.NumberOfLines = lines-1;

				// Check to see that this was the last boundary in the file
				if (temp.Contains(_BoundaryLimiter + "--"))
					_State = ParserState.FinishedEMLAttachments;

				// If it is an rsmf.zip file, record its information
				if ((MyAttachmentInfo.Filename != null) && (MyAttachmentInfo.Filename.ToLower().Equals("rsmf.zip")))
					_RSMFZipInfo = MyAttachmentInfo;

				_EMLAttachmentsList.Add(MyAttachmentInfo);
			}

			return _EMLAttachmentsList;
		}

		/// <summary>
		/// Returns a stream to the given attachment. The caller should use the offset and length
		/// </summary>
		/// <param name="AttachmentInfo"></param>
		/// <returns></returns>
		public Stream GetAttachment(IAttachmentInformation AttachmentInfo) {
			if (AttachmentInfo == null)
				return null;

			// This only works with the attachment information object
			// obtained from GetAttachmentList()
			if (AttachmentInfo.GetType() != typeof(AttachmentInformation))
				throw new RSMFLibraryException("AttachmentInfo object is not a valid object for EML Reader");

			AttachmentInformation MyAttachInfo = (AttachmentInformation)AttachmentInfo;

			// Run the files input stream to the beginning of the attachment
			_Stream.BaseStream.Position = MyAttachInfo.BeginOffset;
			
			//Base64 section size: 76 chars (not including CRLF) (this is also the max size of a line we will read)
			string inputPeekLine = "";
			// A base64 line is taken to be at most 76 characters; -1 switches the length check off
			// for other encodings.
			int base64LineSize = MyAttachInfo.IsBase64Encoded ? 76 : -1;
			
			// Pre-sizes the buffer only: 76 encoded characters decode to 57 bytes (0.75), so 0.8
			// overshoots a little. For example, 1000 lines give a capacity of 60800 bytes.
			double decodedSize = MyAttachInfo.IsBase64Encoded
				? MyAttachInfo.NumberOfLines * base64LineSize * 0.8
				: 0d;
			MemoryStream attachmentBytesBuilder = new MemoryStream(Convert.ToInt32(decodedSize));

			//Use Base64BulkReads only on data that is known to be Base64 encoded (otherwise there is presumed performance hit to check all lines)
			StringBuilder bulkReadBase64Section = new StringBuilder();
			
			int lineCounter = 0;
			
			while (lineCounter < MyAttachInfo.NumberOfLines)
			{
				bulkReadBase64Section.Clear();

				//need some reasonable number of lines to read at a time; assuming 100 as of now (for text files, this mostly works out to a file's ending being reached)
				// This may be able to be optimized for memory better by looking for lines that are the same to minimize memory
				// footprint for large files organized in a like manner. (as long as performance isn't affected).
				int numLinesToRead = 0;
				while (numLinesToRead < 100 && lineCounter < MyAttachInfo.NumberOfLines)
				{
					long lineNumber = _Stream.LineNumber;

					// A leftover partial line from the padding loop is used before reading a new
					// one. The counters are stepped back so the increments below do not count that
					// line twice.
					if (inputPeekLine.Length == 0)
						inputPeekLine = _Stream.ReadLine();
					else
					{
						numLinesToRead--;
						lineCounter--;
					}

					if (base64LineSize != -1 && inputPeekLine.Length > base64LineSize)
						throw new RSMFLibraryException($"Base64 section contains a line greater than {base64LineSize} at line {lineNumber}.");

					bulkReadBase64Section.Append(inputPeekLine);
					inputPeekLine = "";

					lineCounter++;

					numLinesToRead++;
				} //end small post-condition (numLinesToRead < 100)

				//this is a hacky loop that gets at non-CRLF terminated characters (which would be less than a 3-pack of data)
				//it is a hack because it will always read and append the next line onto the end of the bulkReadBase64Section,
				//because it doesn't break out once it has confirmed the current BulkReadSection is multiple of 4.
				//if it discovers that the next line can't be appended while the current BRS is %4, it will push those new chars
				//onto the global input buffer but keep appending the simpe CRLF onto the current line (the algorithm gets away with this
				//because the extra crlf is non-encoded data)
				while (MyAttachInfo.IsBase64Encoded && bulkReadBase64Section.Length%4 != 0 && lineCounter+1 < MyAttachInfo.NumberOfLines)
				{
					inputPeekLine = _Stream.ReadLine();

					//adding non-valid Base64 data here is safe because we have the 0%4 condition to prevent us from getting
					//to this line if there is only 2 - 3 (?) chars of such data in the Base64 stream, there is no need to
					//restart the section because of it.
					int appendedCharCount = Math.Min(4 - bulkReadBase64Section.Length % 4, inputPeekLine.Length);
					lineCounter++;
					bulkReadBase64Section.Append(inputPeekLine.Substring(0,appendedCharCount));


					inputPeekLine = inputPeekLine.Substring(appendedCharCount);

					// If we are in the second to last line, and still have data left to read
					if (lineCounter + 1 == MyAttachInfo.NumberOfLines)
					{
						bulkReadBase64Section.Append(inputPeekLine);
						inputPeekLine = "";
					}
				}

				byte[] byteArrayToAppend;
				// An empty text section skips decoding. The outer loop still ends because
				// lineCounter has moved on.
				if(MyAttachInfo.ContentType == RSMFChoices.ContentTypeChoices.text && bulkReadBase64Section.Length == 0)
					continue;

				if (MyAttachInfo.IsBase64Encoded)
				{
					try
					{
						byteArrayToAppend = Convert.FromBase64String(bulkReadBase64Section.ToString());
					}
					catch (Exception ex)
					{
						throw new RSMFLibraryException(string.Format("Base64 section at offset {0} could not be decoded.", MyAttachInfo.BeginOffset), ex);
					}
				}
				else if (MyAttachInfo.IsQuotedPrintable)
				{
					// Quoted-printable data is copied as raw ASCII, not decoded, so any character
					// above 127 is rejected. The offset reported is the attachment start plus the
					// position within the section.
					IEnumerable<char> nonHighByteChecker = bulkReadBase64Section.ToString().Where(c => c > 127);
					if (nonHighByteChecker.Count() > 0)
					{
						long offendingOffset = MyAttachInfo.BeginOffset + bulkReadBase64Section.ToString().IndexOf(nonHighByteChecker.ElementAt(0));
						throw new RSMFLibraryException($"quoted-printable section at offset {offendingOffset} contains high-byte characters.");
					}

					//if no throw above, then since all chars are ascii, simply use the ASCII char encoder
					//(more importantly, do not use UTF-8 encoding b/c that could result in strange results
					//if the encoding is actually something like a single-byte extended ASCII charset (ISO-8859-1)
					byteArrayToAppend = System.Text.Encoding.ASCII.GetBytes(bulkReadBase64Section.ToString());
				}
				else
					byteArrayToAppend = System.Text.Encoding.ASCII.GetBytes(bulkReadBase64Section.ToString());

				attachmentBytesBuilder.Write(byteArrayToAppend, 0, byteArrayToAppend.Length);
			}//end loop for entire attachment
			
			attachmentBytesBuilder.Seek(0, SeekOrigin.Begin);
			
			return attachmentBytesBuilder;
		}//end GetAttachment



	#endregion


			#region IRSMFReader Interface

			/// <summary>
			/// Returns a list of all attachments contained within the rsmf.zip.  The
			/// zip is expected to be uncompressed, but will work with compression.
			/// 
			/// Subsequent calls to this method will return the cached list.
			/// </summary>
			/// <returns></returns>
			public List<IAttachmentInformation> GetZipAttachmentList()
		{
			if (_ZipAttachmentsList != null)
				return _ZipAttachmentsList;

			if (_EMLAttachmentsList == null)
				// Force the EML Attachments to be read in, since this was part of
				// the primary email message.
				GetAttachmentList();

			if (_RSMFZipInfo == null)
				throw new RSMFLibraryException("No rsmf.zip file found");

			// Opening the zip re-reads the rsmf.zip attachment through GetAttachment, which moves
			// the file stream position.
			_State = ParserState.InZipAttachments;

			_ZipAttachmentsList = new List<IAttachmentInformation>();

			using (Stream ZipStream = GetAttachment(_RSMFZipInfo)) {
				using (IZipReader myZipReader = _RSMFFactory.CreateZipReader(ZipStream)) {
					var archlist = myZipReader.GetArchiveNodes();
					foreach (ZipArchiveEntry p in archlist) {
						AttachmentInformation att_info = new AttachmentInformation(p.Name);

						// If the node is the manifest, then record its information
						if (att_info.Filename.ToLower().Equals("rsmf_manifest.json")) _ManifestInfo = att_info;

						_ZipAttachmentsList.Add(att_info);
					}
				}
			}

			_State = ParserState.FinishedZipAttachments;

			return _ZipAttachmentsList;
		}

		/// <summary>
		/// Return a stream to the given file in the rsmf.zip given the
		/// attachment information for the file.
		///
		/// Caller is responsible for disposing of the returned stream.
		/// </summary>
		/// <param name="attachinfo"></param>
		/// <returns></returns>
		public Stream GetZipAttachment(IAttachmentInformation attachinfo)
		{
			// GetAttachmentList must have run so that _RSMFZipInfo is set. The whole zip is
			// decoded again on every call.
			if (_ZipAttachmentsList == null)
				// Read in all the EMLAttachments so we can find the position of the rsmf.zip attachment
				GetAttachmentList();

			// We need to read the entire file into memory, because we need
			// a seekable stream
			MemoryStream MemoryReader = new MemoryStream();
			using (Stream ZipStream = GetAttachment(_RSMFZipInfo)) {
				using (IZipReader myZipReader = _RSMFFactory.CreateZipReader(ZipStream)) {
					Stream archstream = myZipReader.GetArchiveNode(attachinfo.Filename);
					archstream.CopyTo(MemoryReader);
					MemoryReader.Seek(0, SeekOrigin.Begin);
				}
			}

			return MemoryReader;
		}

		public List<RSMFParticipant> GetRSMFParticipants()
		{
			if (_Participants != null)
				return _Participants;

			ParseManifest();

			return _Participants;
		}

		public List<RSMFConversation> GetRSMFConversations()
		{
			if (_Conversations != null)
				return _Conversations;

			ParseManifest();

			return _Conversations;
		}

		public List<RSMFEvent> GetRSMFEvents()
		{
			if (_Events != null)
				return _Events;

			ParseManifest();

			return _Events;
		}
		#endregion

		#region Support Methods
		private void ParseManifest()
		{
			if (_State == ParserState.Done)
				return;

			if (_ZipAttachmentsList == null)
				GetZipAttachmentList();

			if (_ManifestInfo == null)
				throw new RSMFLibraryException("No rsmf_manifest.json found");

			_State = ParserState.ReadManifest;

			// The manifest reader takes ownership of the stream and disposes of it along with
			// itself.
			using (var reader = _RSMFFactory.CreateRSMFManifestReader(GetZipAttachment(_ManifestInfo))) {
				_Participants = reader.GetParticipants();
				_Conversations = reader.GetConversations();
				_Events = reader.GetEvents();
			}

			_State = ParserState.Done;
		}
		#endregion

	}
}
