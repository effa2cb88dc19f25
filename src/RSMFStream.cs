/*
 * Reads text lines from a stream through BinaryReader. ReadLine pulls up to 120 bytes at a time
 * and looks for a CR, LF or CRLF ending. It then seeks the base stream back so the next read
 * starts right after that ending, which needs a seekable stream. Bytes are collected before being
 * decoded as UTF-8, so a character split across chunks still decodes whole.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Relativity.RSMF
{
    internal class RSMFStream : BinaryReader
    {
        private const int MAX_BUF_SIZE = 120;

        public RSMFStream(Stream input) : base(input)
        {
        }
        
        public RSMFStream(Stream input, Encoding enc) : base(input, enc)
        {
        }
        
        public RSMFStream(Stream input, Encoding enc, bool leaveOpen) : base(input, enc, leaveOpen)
        {
        }

        public long LineNumber { get; private set; }

        public string ReadLine()
        {
            byte[] bytebuf = this.ReadBytes(MAX_BUF_SIZE);
            // Null marks the end of the stream, and LineNumber does not advance.
            if (bytebuf.Length == 0)
                return null;

            List<byte> line = new List<byte>();

            bool foundMatch = false;
            int eol = 0;

            while (!foundMatch)
            {
                int i = 0;
                for (; i < bytebuf.Length; i++)
                {
                    if (bytebuf[i] == '\r')
                    {
                        eol = i;

                        // we found what we were looking for.
                        // one more thing... skip the \n if next in buffer
                        i++;
                        // A CR was the last byte of the chunk, so any LF after it is still in the
                        // stream; it is peeked and consumed there.
                        if (i == bytebuf.Length)
                        {
                            if (PeekChar() == '\n')
                                this.ReadChar();
                        }
                        else if (bytebuf[i] == '\n')
                            i++;

                        foundMatch = true;
                        break;
                    }
                    else if (bytebuf[i] == '\n')
                    {
                        // we found what we were looking for.
                        foundMatch = true;
                        eol = i;
                        i++;
                        break;
                    }
                }

                if (!foundMatch)
                    eol = bytebuf.Length;

                // The offset is zero or negative. With 120 bytes read and an LF at index 9, i is
                // 10, so the seek moves back 110 and bytes 0 to 8 become the line.
                this.BaseStream.Seek(i - bytebuf.Length, SeekOrigin.Current);
                byte[] line_bytes = new byte[eol];
                Array.Copy(bytebuf, 0, line_bytes, 0, eol);
                line.AddRange(line_bytes);

                if (!foundMatch)
                {
                    bytebuf = this.ReadBytes(MAX_BUF_SIZE);
                    // A final line with no ending is returned as it is once no bytes remain.
                    if (bytebuf.Length == 0)
                    {
                        foundMatch = true;

                        // Leave the loop if there is no more buffer to look through and no \r or \n is found
                        break;
                    }
                }
            }
            LineNumber++;
            return Encoding.UTF8.GetString(line.ToArray());
        }        
    }
}
