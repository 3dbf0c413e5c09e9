/*
 * Reads and writes separated-values files, one row a line, fields split by the locale's list
 * separator (the current culture's when the locale is null). A field holding the separator, a
 * quote or a line break is written in quotes with its quotes doubled, and read back unchanged.
 */
using LumenWorks.Framework.IO.Csv;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace BRASATEC.Data.IO {
    public static class CSVFile {
        /// <summary>
        /// Gets the file filter for the Open File dialog box, as description|pattern pairs.
        /// </summary>
        public static string FileFilter { get { return "CSV files (*.csv)|*.csv"; } }

        /// <summary>
        /// Gets the field separator of the locale, or of the current culture when it is null.
        /// </summary>
        internal static char GetSeparator(CultureInfo locale) {
            return (locale ?? CultureInfo.CurrentCulture).TextInfo.ListSeparator[0];
        }
    }

    public class CSVFileReader : IDisposable {
        CsvReader reader;

        CSVFileReader(TextReader text, CultureInfo locale) {
            reader = new CsvReader(text, false, CSVFile.GetSeparator(locale));
        }

        /// <summary>
        /// Opens the file for reading; a missing file throws an IOException.
        /// </summary>
        public static CSVFileReader Open(string file, CultureInfo locale) {
            return new CSVFileReader(new StreamReader(file), locale);
        }

        /// <summary>
        /// Gets the first row of the file.
        /// </summary>
        public static string[] GetFirstRow(string file, CultureInfo locale) {
            using(CSVFileReader reader = Open(file, locale))
                return reader.ReadLine();
        }

        /// <summary>
        /// Reads the next row's fields, or null at the end of the file.
        /// </summary>
        public string[] ReadLine() {
            if(!reader.ReadNextRecord())
                return null;

            string[] fields = new string[reader.FieldCount];
            for(int i = 0; i < fields.Length; i++)
                fields[i] = reader[i];
            return fields;
        }

        public void Dispose() {
            reader.Dispose();
        }
    }

    public class CSVFileWriter : IDisposable {
        StreamWriter writer;
        CultureInfo culture;
        string separator;
        /// <summary>
        /// The characters that make a field need quotes: the separator, a quote and line breaks.
        /// </summary>
        char[] quoted;

        CSVFileWriter(StreamWriter writer, CultureInfo locale) {
            this.writer = writer;
            this.culture = locale ?? CultureInfo.CurrentCulture;
            this.separator = CSVFile.GetSeparator(locale).ToString();
            this.quoted = new char[] { separator[0], '"', '\r', '\n' };
        }

        /// <summary>
        /// Creates the file, replacing any file of that name.
        /// </summary>
        public static CSVFileWriter Create(string file, CultureInfo locale) {
            return new CSVFileWriter(new StreamWriter(file), locale);
        }

        /// <summary>
        /// Writes one line. A sequence of strings gives one field per item, a null an empty field,
        /// and any other value its text in the locale.
        /// </summary>
        public void AddLine(object[] values) {
            List<string> fields = new List<string>();
            foreach(object value in values) {
                if(value is IEnumerable<string>)
                    fields.AddRange((IEnumerable<string>)value);
                else
                    fields.Add(Convert.ToString(value, culture));
            }
            writer.WriteLine(string.Join(separator, fields.Select(Quote)));
        }

        string Quote(string field) {
            if(field == null)
                return string.Empty;
            if(field.IndexOfAny(quoted) < 0)
                return field;
            return "\"" + field.Replace("\"", "\"\"") + "\"";
        }

        public void Dispose() {
            writer.Dispose();
        }
    }
}
