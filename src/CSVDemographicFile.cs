/*
 * Loads a comma-separated demographics file into memory as one record per respondent, keyed by the
 * first column, and works out from the contents how each remaining column should be typed. The
 * private constructor does the reading, and Open is its only public wrapper. Analyze and
 * BuildDemographicInfo both call Open and then work on the loaded records, while GetVariableLabels
 * reads just the first row. BuildDemographicInfo opens without a header so the first row stays in
 * the data, decides from that row whether it was labels, and classifies each column as Text,
 * Continuous or Categorical. The reader and the analysis drive the same progress meter, and each
 * calls Begin and End on it.
 */
using LumenWorks.Framework.IO.Csv;
using BRASATEC.Application;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace BRASATEC.Data.IO {
    #region CSVDemographicFile
    public class CSVDemographicFile {
        /// <summary>
        /// Gets the file filter for the Open File dialog box
        /// </summary>
        public static string FileFilter {
            // The filter string is shared with CSVFile, and CSVDemographicInfo.QueryErrors parses
            // it as description|pattern pairs to check a file's extension.
            get { return CSVFile.FileFilter; }
        }
        public string FileName { get { return strFileName; } }
        /// <summary>
        /// Gets whether the file has labels for each data column.
        /// </summary>
        public bool HasLabels { get { return lstLabels.Count > 0; } }
        /// <summary>
        /// Gets the variable count.  This is the count of the number of demographic variables
        /// for each respondent in the file.
        /// </summary>
        public int VariableCount {
            get {
                // Rows may have different lengths, so the count is that of the widest respondent.
                // With no respondents the count is 0, because Max would throw on an empty
                // sequence.
                return dicRespondents.Count == 0 ? 0 : dicRespondents.Values.Select(x => x.VariableCount).Max();
            }
        }
        /// <summary>
        /// Gets the respondent count.  This is the count of the number of records in the file.
        /// </summary>
        public int RespondentCount { get { return dicRespondents.Count; } }
        /// <summary>
        /// Gets the variable labels for this demographic file.  If the file does not contain labels,
        /// default labels will be returned.
        /// </summary>
        public string[] VariableLabels {
            get {
                // Stored labels are returned as they are, even when their count differs from
                // VariableCount. Defaults such as Variable1, Variable2, Variable3 for a count of 3
                // are built only when no labels were stored, for example when the first row held
                // only the id column.
                if(lstLabels.Count > 0)
                    return lstLabels.ToArray();

                string[] astrLabels = new string[VariableCount];
                for(int i = 0; i < VariableCount; i++)
                    astrLabels[i] = string.Format("Variable{0}", i + 1);
                return astrLabels;
            }
        }
        /// <summary>
        /// Gets the set of respondent ids from the dictionary.
        /// </summary>
        public IEnumerable<string> RespondentIDs { get { return this.dicRespondents.Keys; } }
        /// <summary>
        /// Gets the label of the RespondentID column.  When calling Create, the user may
        /// supply different labels.
        /// </summary>
        public string RespondentColumnLabel { get { return strRespondentLabel; } }

        /// <summary>
        /// The respondent column label keeps its default unless a header row supplies one.
        /// lstLabels is replaced during a header read and is filled with defaults otherwise.
        /// </summary>
        string strFileName = string.Empty, strRespondentLabel = "Respondent";
        List<string> lstLabels = new List<string>();
        /// <summary>
        /// Keyed by the first column's text, so each id may appear only once; Dictionary.Add in the
        /// constructor turns a repeated id into an error.
        /// </summary>
        Dictionary<string, RespondentDemographicInfo> dicRespondents =
            new Dictionary<string, RespondentDemographicInfo>();

        /// <summary>
        /// Provides an indexer into this data file.
        /// </summary>
        /// <param name="strRespID">The respondent to lookup.</param>
        /// <returns></returns>
        public RespondentDemographicInfo this[string strRespID] {
            get {
                RespondentDemographicInfo info = null;
                // Unknown ids give null rather than an exception, so callers must check the
                // result.
                if(this.dicRespondents.TryGetValue(strRespID, out info))
                    return info;
                else return null;
            }
        }

        /// <summary>
        /// Constructs a CSVDemographicFile object.
        /// </summary>
        /// <param name="strFile">The name of the file to open.</param>
        /// <param name="headerrow"></param>
        /// <param name="progress"></param>
        CSVDemographicFile(string strFile, bool headerrow, CultureInfo locale, IProgressMeter progress) {
            // The outer handlers rewrap every failure. An IOException becomes the 'could not be
            // opened' message, and any other exception, including the line-numbered ones thrown
            // from the loop below, becomes the general read error with the inner message appended.
            try {
                this.strFileName = strFile;
                
                using(CSVFileReader file = CSVFileReader.Open(strFile, locale)) {
                    if(progress != null) {
                        // The meter shows no visual bar here but allows cancelling, and the
                        // finally block below ends it even when reading throws.
                        progress.EnableVisualProgress(false);
                        progress.EnableCancel(true);
                        progress.Begin();
                    }

                    // iLine counts the rows read so far, starting at 1 for the first, so error
                    // messages can point near the row that failed.
                    int iLine = 1;
                    var fields = file.ReadLine();
                    
                    // With a header, the first cell names the id column, the rest become labels,
                    // and reading moves on to the first data row. Without a header, the first row
                    // stays as data and only its width is used to make default labels.
                    if(headerrow) {
                        // Set header labels
                        strRespondentLabel = fields.First();
                        lstLabels = fields.Subset(1).ToList();

                        iLine++;
                        fields = file.ReadLine();
                    }
                    else {
                        // Create default variable labels
                        lstLabels.Clear();
                        // varnum starts at 1 because field 0 is the id, so a first row of 4 fields
                        // gives Variable1 to Variable3.
                        for(int varnum = 1; varnum < fields.Length; varnum++)
                            lstLabels.Add(string.Format("Variable{0}", varnum));
                    }

                    // The loop ends when ReadLine returns null or the user cancels. A cancel keeps
                    // the rows read so far and raises no error.
                    while(fields != null && (progress == null || !progress.CheckForCancel())) {

                        try { 
                            // Try to add the respondent to the list.  Will throw an exception if
                            // the respondent is already present.
                            dicRespondents.Add(fields[0], new RespondentDemographicInfo(fields[0], fields.Subset(1, fields.Length - 1)));
                            // The line counter advances only after a successful add, so a failure
                            // reports the row that was being added.
                            iLine++;

                            fields = file.ReadLine();
                        }
                        catch(ArgumentException) {
                            // An exception thrown from this catch is not handled by the sibling
                            // catch below. It reaches the outer catch(Exception) and ends up as
                            // 'More information: On or near line N: There is a duplicate
                            // respondent id...'.
                            throw new ArgumentException(string.Format("On or near line {0}: There is a duplicate respondent id in the demographic data.", iLine));
                        }
                        catch(Exception exc2) {
                            // Any other failure while adding this row or reading the next one gets
                            // the line prefix before the outer handler wraps it again.
                            throw new Exception(string.Format("On or near line {0}: {1}", iLine, exc2.Message));
                        }
                    }
                }
            }
            catch(IOException exc) {
                // The loop converts its own errors, so only IOExceptions from opening the file or
                // reading its first rows reach this handler.
                throw new IOException(string.Format("The file '{0}' could not be opened.  It may be open in another application.", strFileName), exc);
            }
            catch(Exception exc) {
                // Only the message of the original exception is carried over; it is not kept as
                // InnerException.
                throw new Exception(string.Format("An error occurred reading the demographics file.  The file may be corrupted or have non-numeric values (excluding the header row).\n\nMore information: {0}", exc.Message));
            }
            finally {
                if(progress != null)
                    progress.End();
            }
        }

        /// <summary>
        /// Opens the specified CSV demographic file.  Reports progress using the progress meter.
        /// </summary>
        /// <param name="strFile">The file to open.</param>
        /// <param name="headerrow"></param>
        /// <param name="progress"></param>
        /// <returns></returns>
        public static CSVDemographicFile Open(string strFile, bool headerrow, CultureInfo locale, IProgressMeter progress) {
            // Open is the only way to construct the class, and the whole file has been read when
            // it returns.
            return new CSVDemographicFile(strFile, headerrow, locale, progress);
        }

        /// <summary>
        /// Analyze the demographics file and returns information on the file contents.
        /// </summary>
        /// <param name="strFile">The file to open.</param>
        /// <param name="progress"></param>
        /// <returns></returns>
        public static string Analyze(string strFile, CultureInfo locale, IProgressMeter progress) {
            StringBuilder sb = new StringBuilder();

            try {
                // Cancel is checked only before reading. A cancel during the read is not reported
                // here, and the summary then covers just the rows read up to that point.
                if(progress == null || !progress.CheckForCancel()) {
                    // The file is opened with a header, so the first row is taken as labels and
                    // never counted as a case.
                    CSVDemographicFile file = Open(strFile, true, locale, progress);

                    sb.AppendFormat("Summary of {0}\n", strFile);
                    sb.AppendFormat("   Number of cases: {0}\n", file.RespondentCount);
                    sb.AppendFormat("   Number of variables per case: {0}\n", file.VariableCount);

                    // HasLabels is true whenever the header row had more than the id cell, so the
                    // else branch shows only for a header row with a single field.
                    if(file.HasLabels) {
                        sb.AppendFormat("   The file contains these variable labels:\n");
                        foreach(string strLabel in file.VariableLabels)
                            sb.AppendFormat("      {0}\n", strLabel);
                    }
                    else
                        sb.AppendFormat("   The file does not contain labels.  Default labels will be used.\n");
                }
                else
                    sb.Append("**Canceled");
            }
            catch(Exception exc) {
                // Errors are returned as the summary text instead of being thrown, so callers get
                // a message either way.
                return exc.Message;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Gets the variable labels from a file.  If the file is missing a header row, default labels will
        /// be assigned.
        /// </summary>
        /// <param name="strFile">The file to read labels from.</param>
        /// <returns>The variable labels.</returns>
        public static string[] GetVariableLabels(string strFile, CultureInfo locale) {
            // Reads only the first row. The first column is the respondent id and is left out of
            // the result in both branches. An empty file has no row and so no labels.
            string[] astrLabels = CSVFileReader.GetFirstRow(strFile, locale);
            bool bHasLabels = false;
            if(astrLabels != null) {
                bHasLabels = true;
                foreach(string strLabel in astrLabels.Skip(1)) {
                    // As in BuildDemographicInfo, the row counts as labels only when each cell
                    // after the id is non-blank and not a number in the given locale. For example,
                    // 'ID,Age,Region' gives Age and Region, while '101,34,2' or 'R1,34,North'
                    // gives Variable1 and Variable2.
                    if(strLabel.Trim().Length == 0 || strLabel.IsNumber(locale)) {
                        bHasLabels = false;
                        break;
                    }
                }
            }
            else
                return new string[0];

            // The result is one shorter than the row because the id column is dropped.
            string[] astrReturn = new string[astrLabels.Length - 1];
            if(bHasLabels) {
                for(int i = 1; i < astrLabels.Length; i++)
                    astrReturn[i - 1] = astrLabels[i];
            }
            else {
                for(int i = 1; i < astrLabels.Length; i++)
                    astrReturn[i - 1] = string.Format("Variable{0}", i);
            }
            return astrReturn;
        }

        /// <summary>
        /// Builds demographic variable information from a demographic file.
        /// </summary>
        /// <param name="strFile">The file to read information from.</param>
        /// <param name="progress">A progress meter that is used to update the 
        /// user as to the progress of the analysis.  May be null.</param>
        /// <param name="containslabels">Reference boolean that will be set if the file
        /// contains variable labels.</param>
        /// <returns>Demographic variable information gleaned from the file.</returns>
        public static DemographicVariable[] BuildDemographicInfo(string strFile, CultureInfo locale, IProgressMeter progress, ref bool containslabels) {
            try {
                // The file is read without a header so the first row stays among the records and
                // can be tested below as a possible label row. The reader ends the progress meter
                // in its finally block, so the meter is begun again here.
                CSVDemographicFile csvfile = Open(strFile, false, locale, progress);

                if(progress != null) {
                    // A cancel during the read leaves partial data, so it is checked here and
                    // turned into a null result by the catch below.
                    if(progress.CheckForCancel())
                        throw new OperationCanceledException();

                    progress.EnableVisualProgress(false);
                    progress.EnableCancel(true);
                    progress.Begin();
                    progress.SetPosition(0, "Analyzing demographic data...");
                }

                // Create an array of data about the demographics
                RespondentDemographicInfo[] aData = csvfile.dicRespondents.Values.ToArray();

                // Determine if the file contains labels
                containslabels = (aData[0].VariableCount == csvfile.VariableCount);
                // The first entry is treated as the file's first row. It counts as labels only if
                // it is as wide as the widest row and each of its cells is non-blank and not a
                // number in the given locale. Example: 'ID,Age,Region' above rows like
                // '1,34,North' passes, while a first row of '1,34,North' fails on '34'.
                for(int i = 0; i < csvfile.VariableCount && containslabels; i++) {
                    string strData = aData[0].Variables[i];
                    if(string.IsNullOrWhiteSpace(strData) || strData.IsNumber(locale))
                        containslabels = false;
                }

                // Build the information
                List<DemographicVariable> lvar = new List<DemographicVariable>();
                // Each column is classified from its distinct non-blank values. Rows too short to
                // reach column i contribute an empty string, which the blank filter later drops.
                for(int i = 0; i < csvfile.VariableCount; i += 1) {
                    // Get the information
                    List<string> lstInfo =
                        aData.Select(r => (i < r.VariableCount ? r.Variables[i] : String.Empty)).ToList();

                    // Get the label and contents
                    string strLabel = null;
                    // When the first row is labels, its cell becomes this column's label and is
                    // removed so it is not classified as data.
                    if(containslabels) {
                        strLabel = lstInfo[0];
                        lstInfo.RemoveAt(0);
                    }
                    else
                        strLabel = string.Format("Variable{0}", i + 1);

                    if(progress != null) {
                        // Cancel is checked once per column.
                        if(progress.CheckForCancel())
                            throw new OperationCanceledException();

                        progress.SetPosition(0, string.Format("Analyzing {0}...", strLabel));
                    }

                    // Blanks and repeats are removed before classifying, so the 100 limits below
                    // count distinct values, not rows.
                    lstInfo = lstInfo.Where(x => !string.IsNullOrWhiteSpace(x)).Distinct().ToList();

                    if(lstInfo.Count == 0) {
                        // Every observation was missing for this variable.  Just default to Text.
                        lvar.Add(DemographicVariable.Create(VariableDataType.Text, strLabel, null));
                        continue;
                    }
                    else if(lstInfo.All((x) => x.IsNumber(locale))) {
                        // All numeric
                        if(lstInfo.Any((x) => !x.IsIntegerGreaterThanZero()) || lstInfo.Count > 100)
                            lvar.Add(DemographicVariable.Create(VariableDataType.Continuous, strLabel, null));
                        else {
                            // A numeric column is categorical only when every distinct value
                            // passes IsIntegerGreaterThanZero and there are at most 100 of them;
                            // otherwise it is Continuous. Categories are sorted as strings, so
                            // values 1, 2, 10 come out as 1, 10, 2, and each category uses the
                            // same text for its label and its value.
                            List<DemographicVariable.Category> cats =
                                lstInfo.OrderBy(x => x).Select(x => new DemographicVariable.Category() { Label = x, Value = x }).ToList();
                            lvar.Add(DemographicVariable.Create(VariableDataType.Categorical, strLabel, cats));
                        }
                    }
                    else if(lstInfo.All((x) => x.Length < 50 && x.IsAlphaNumeric()) &&
                        lstInfo.Count <= 100) {
                        // Text
                        List<DemographicVariable.Category> cats =
                            lstInfo.OrderBy(x => x).Select(x => new DemographicVariable.Category() { Label = x, Value = x }).ToList();
                        // A non-numeric column is categorical when it has at most 100 distinct
                        // values, each under 50 characters and passing IsAlphaNumeric. A column
                        // with longer or other values falls through to Text.
                        lvar.Add(DemographicVariable.Create(VariableDataType.Categorical, strLabel, cats));
                    }
                    else {
                        // Everything else
                        lvar.Add(DemographicVariable.Create(VariableDataType.Text, strLabel, null));
                    }
                }

                return lvar.ToArray();
            }
            catch(OperationCanceledException) {
                // Try to get out without any further processing.  This could happen if the user cancels the analysis.
                return null;
            }
            catch {
                // Other exceptions pass up unchanged, and the finally block still ends the
                // progress meter.
                throw;
            }
            finally {
                if(progress != null)
                    progress.End();
            }
        }

        #region RespondentDemographicInfo
        /// <summary>
        /// Demographic data for a respondent.
        /// </summary>
        public class RespondentDemographicInfo {
            /// <summary>
            /// Gets the respondent id for this info.
            /// </summary>
            public string RespondentID { get; private set; }
            /// <summary>
            /// Gets the list of demographic variable information for the respondent.
            /// </summary>
            public string[] Variables { get; private set; }
            /// <summary>
            /// Gets the count of variables for this respondent.
            /// </summary>
            public int VariableCount {
                // A null variables array counts as zero variables.
                get { return Variables == null ? 0 : Variables.Length; }
            }
            /// <summary>
            /// Constructs a RespondentDemographicInfo object.
            /// </summary>
            /// <param name="id">The respondent id.</param>
            /// <param name="variables">The set of demographic variable information.</param>
            internal RespondentDemographicInfo(string id, string[] variables) {
                // The array reference is stored as given, not copied.
                this.RespondentID = id;
                this.Variables = variables;
            }
        }
        #endregion
    }
    #endregion
}
