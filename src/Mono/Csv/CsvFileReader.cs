using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Mono.Csv
{
    /// <summary>
    /// Reads CSV rows from a stream. A field in quotes may hold the delimiter, line breaks and
    /// doubled quotes (read as one quote); lines may end in CRLF, LF or CR.
    /// </summary>
    public class CsvFileReader : CsvFileCommon
    {
        private const int EndOfStream = -1;

        private readonly StreamReader mReader;
        private readonly EmptyLineBehavior mEmptyLineBehavior;

        public CsvFileReader(Stream iStream, EmptyLineBehavior iEmptyLineBehavior)
        {
            mReader = new StreamReader(iStream);
            mEmptyLineBehavior = iEmptyLineBehavior;
        }

        /// <summary>
        /// Adds every remaining row to iRows, one list of fields each.
        /// </summary>
        public void ReadAll(List<List<string>> iRows)
        {
            List<string> row = new List<string>();

            while (ReadRow(row))
            {
                iRows.Add(row);
                row = new List<string>();
            }
        }

        /// <summary>
        /// Fills iColumns with the next row's fields. False at the end of the stream, or at an
        /// empty line under EmptyLineBehavior.EndOfFile.
        /// </summary>
        private bool ReadRow(List<string> iColumns)
        {
            iColumns.Clear();

            while (IsLineEnd(mReader.Peek()))
            {
                ReadLineEnd();

                switch (mEmptyLineBehavior)
                {
                    case EmptyLineBehavior.NoColumns:
                        return true;
                    case EmptyLineBehavior.EmptyColumn:
                        iColumns.Add(string.Empty);
                        return true;
                    case EmptyLineBehavior.EndOfFile:
                        return false;
                }
            }

            if (mReader.Peek() == EndOfStream)
            {
                return false;
            }

            while (true)
            {
                iColumns.Add(ReadField());

                if (mReader.Peek() == Delimiter)
                {
                    mReader.Read();
                    continue;
                }

                ReadLineEnd();
                return true;
            }
        }

        /// <summary>
        /// Reads one field up to, not including, the delimiter or line end after it.
        /// </summary>
        private string ReadField()
        {
            StringBuilder field = new StringBuilder();

            if (mReader.Peek() == Quote)
            {
                mReader.Read();

                while (true)
                {
                    int character = mReader.Read();

                    if (character == EndOfStream)
                    {
                        return field.ToString();
                    }

                    if (character == Quote)
                    {
                        if (mReader.Peek() != Quote)
                        {
                            break;
                        }

                        mReader.Read();
                    }

                    field.Append((char)character);
                }
            }

            // Unquoted text, or text after a closing quote, runs to the delimiter or line end.
            while (mReader.Peek() != EndOfStream && mReader.Peek() != Delimiter && !IsLineEnd(mReader.Peek()))
            {
                field.Append((char)mReader.Read());
            }

            return field.ToString();
        }

        private bool IsLineEnd(int iCharacter)
        {
            return iCharacter == '\r' || iCharacter == '\n';
        }

        /// <summary>
        /// Consumes one line end: CRLF, LF or CR.
        /// </summary>
        private void ReadLineEnd()
        {
            if (mReader.Read() == '\r' && mReader.Peek() == '\n')
            {
                mReader.Read();
            }
        }
    }
}
