/*
 * Stand-in for the LumenWorks CSV reader (LumenWorks.Framework.IO.Csv), which the NuGet registry
 * here does not serve. It holds only the members CSVFileReader calls and hands the parsing on to
 * Microsoft.VisualBasic.FileIO.TextFieldParser: quoted fields may hold the delimiter, doubled
 * quotes and line breaks, and each record keeps its own field count.
 */
using Microsoft.VisualBasic.FileIO;
using System;
using System.IO;

namespace LumenWorks.Framework.IO.Csv {
    public class CsvReader : IDisposable {
        TextFieldParser parser;
        string[] record;

        /// <summary>
        /// Reads records from reader; with hasHeaders the first record is skipped as headers.
        /// </summary>
        public CsvReader(TextReader reader, bool hasHeaders, char delimiter) {
            parser = new TextFieldParser(reader);
            parser.SetDelimiters(delimiter.ToString());
            parser.HasFieldsEnclosedInQuotes = true;
            parser.TrimWhiteSpace = false;
            if(hasHeaders)
                ReadNextRecord();
        }

        /// <summary>
        /// Moves to the next record; false at the end of the data.
        /// </summary>
        public bool ReadNextRecord() {
            record = parser.ReadFields();
            return record != null;
        }

        /// <summary>
        /// Gets the field count of the current record.
        /// </summary>
        public int FieldCount { get { return record.Length; } }

        public string this[int field] { get { return record[field]; } }

        public void Dispose() {
            parser.Dispose();
        }
    }
}
