/*
 * Holds a project's choice of demographics file, and whether it has a header row, in a form
 * XmlSerializer can write out and read back. Assigning DemographicsFile through its property
 * raises DemographicSourceChanged, detects the header row again when the file exists, and marks
 * the object dirty. The XML-mapped XmlDemographicsFile property sets the same field without any of
 * these steps. Open turns the stored path and header flag into a CSVDemographicProvider, and
 * QueryErrors checks the path before use. ApplicationSettings must be set before a path to an
 * existing file is assigned, because header detection reads its culture.
 */
using BRASATEC.Application;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace BRASATEC.Data.IO {
    /// <summary>
    /// The DemographicInfo class stores information about a .csv demographics file applied
    /// to a project.  It will eventually get serialized to a <project>.xpre file.
    /// </summary>
    public class CSVDemographicInfo : IRequireApplicationSettings, IDemographicFileInfo, ISupportDirtyEvents, ISupportErrorQueries {
        /// <summary>
        /// Set by SetDirty and cleared by ClearDirty; nothing else changes it.
        /// </summary>
        bool bIsDirty = false;

        /// <summary>
        /// Gets or sets the path to the {xdat} demographic file.  Need XmlElement attribute since the path contains the $pm_path$ macro.  
        /// Don't need to inform CVS of this since we don't read a demographic file in the servers.
        /// </summary>
        [XmlElement("DemographicsFile")]
        public string XmlDemographicsFile { get { return strDemographicFile; } set { strDemographicFile = value == null ? string.Empty : value; } }

        /// <summary>
        /// Gets or sets whether the demographics file contains a header row.
        /// </summary>
        public bool HasHeaderRow { get; set; }

        /// <summary>
        /// Backs both DemographicsFile and XmlDemographicsFile; the XML setter turns null into an
        /// empty string.
        /// </summary>
        string strDemographicFile = string.Empty;

        /// <summary>
        /// Constructs a DemographicInfo object.
        /// </summary>
        public CSVDemographicInfo() {
            // Going through the property changes nothing here. The field already holds an empty
            // string and the case-insensitive compare finds no change, so no event fires and the
            // object stays clean.
            this.DemographicsFile = string.Empty;
        }

        /// <summary>
        /// Gets or sets the project's application build settings.
        /// </summary>
        [XmlIgnore]
        public IApplicationSettings ApplicationSettings { get; set; }

        /// <summary>
        /// An event raised when the demographic source changes.
        /// </summary>
        public event EventHandler DemographicSourceChanged;

        /// <summary>
        /// Gets whether demographic data is available.
        /// </summary>
        public bool IsDemographicDataAvailable {
            // True only for a non-empty path to an existing file, and the disk is checked on every
            // read of this property.
            get { return !string.IsNullOrEmpty(strDemographicFile) && File.Exists(strDemographicFile); }
        }

        /// <summary>
        /// Gets or sets the demographics file.
        /// </summary>
        [XmlIgnore]
        public string DemographicsFile {
            get { return this.strDemographicFile; }
            set {
                // The compare ignores case, so assigning 'C:\Data\A.csv' over 'c:\data\a.CSV'
                // changes nothing and raises no events.
                if(string.Compare(this.strDemographicFile, value, true) != 0) {
                    this.strDemographicFile = value;

                    // Raise the DemographicSourceChanged event after the file changes.
                    if(DemographicSourceChanged != null)
                        DemographicSourceChanged(this, EventArgs.Empty);

                    // The change event fires before this detection, so handlers still see the old
                    // HasHeaderRow. The analysis runs without a progress meter to learn whether
                    // the first row holds labels, and that flag becomes HasHeaderRow. When the
                    // file is missing, the flag keeps its previous value.
                    if(IsDemographicDataAvailable) {
                        // We have to have a demographics file to query for variables.
                        bool bHasHeaderRow = false;
                        var aVariables = CSVDemographicFile.BuildDemographicInfo(this.strDemographicFile,
                            this.ApplicationSettings.CurrentCulture, null /*progress*/, ref bHasHeaderRow).ToList();
                        this.HasHeaderRow = bHasHeaderRow;
                    }

                    // Mark the object dirty
                    this.SetDirty();
                }
            }
        }

        /// <summary>
        /// Gets the <see cref="CSVDemographicProvider"/> for this file for sidebar declaration support in .xpre files.
        /// </summary>
        /// <param name="progress"></param>
        /// <returns>The <see cref="IDemographicFileProvider"/> for this file, or null if none.</returns>
        public IDemographicFileProvider Open(IProgressMeter progress, CultureInfo locale = null) {
            // The stored header flag is passed as a definite value, so it replaces the provider's
            // own header detection. A null locale is handed on as is.
            return CSVDemographicProvider.Open(this.DemographicsFile, locale, HasHeaderRow, progress);
        }

        #region ISupportDirtyEvents Members
        event DirtyEventHandler eventDirtyChanged;

        /// <summary>
        /// An event that is raised when (isDirty || isDefault) transitions from false to true.
        /// </summary>
        public event DirtyEventHandler DirtyChanged {
            // The add accessor ignores a handler that is already subscribed, so each handler is
            // called at most once per raise.
            add { if(eventDirtyChanged == null || !eventDirtyChanged.GetInvocationList().Contains(value)) eventDirtyChanged += value; }
            remove { eventDirtyChanged -= value; }
        }

        /// <summary>
        /// Gets whether the object is dirty.  This will return true if the object is dirty and not in the default state.
        /// </summary>
        public bool IsDirty { get { return bIsDirty; } }
        /// <summary>
        /// Sets the object as dirty.
        /// </summary>
        public void SetDirty() {
            // Sets the flag and raises DirtyChanged with Dirty on every call, not only when the
            // flag was previously clear.
            bIsDirty = true;

            if(this.eventDirtyChanged != null)
                this.eventDirtyChanged(this, bIsDirty ? DirtyEventArgs.Dirty : DirtyEventArgs.NotDirty);
        }
        /// <summary>
        /// Clear's the object's dirty flag.
        /// </summary>
        public void ClearDirty() {
            // Raises DirtyChanged with NotDirty on every call, even when the object was already
            // clean.
            bIsDirty = false;

            if(this.eventDirtyChanged != null)
                this.eventDirtyChanged(this, bIsDirty ? DirtyEventArgs.Dirty : DirtyEventArgs.NotDirty);
        }
        #endregion // ISupportDirtyEvents Members

        /// <summary>
        /// Queries for errors associated with the demographic description.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ErrorQueryInfo> QueryErrors(object obj) {
            // An empty path yields no errors. Otherwise at most one problem is reported, checked
            // in this order: missing file, file open elsewhere, wrong extension.
            ErrorQueryList errorList = new ErrorQueryList();

            // Make sure the demographic file actually exists.
            if(!string.IsNullOrEmpty(DemographicsFile)) {
                if(!File.Exists(DemographicsFile))
                    errorList.Add("Error: The demographic data file does not exist.");
                // See if the file is open
                else if(FileHelpers.IsFileOpen(DemographicsFile, true))
                    errorList.Add(ErrorQueryType.Warning, "The demogaphic data file '{0}' is open in another application.", DemographicsFile);
                else {
                    // See if the extension is correct
                    string strResponseExtension = String.Format("*{0}", Path.GetExtension(DemographicsFile));
                    // The filter is split into alternating description and pattern parts, and an
                    // odd count throws instead of adding to the list. Example: 'Text|*.csv;*.txt'
                    // gives the patterns '*.csv' and '*.txt', and 'data.CSV' becomes '*.CSV',
                    // which matches because the compare ignores case.
                    string[] aFilters = CSVDemographicFile.FileFilter.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                    if((aFilters.Length % 2) == 1)
                        throw new Exception("The file filter could not be parsed correctly.");

                    // Every other element is an extension
                    List<string> lstExtensions = new List<string>();
                    for(int i = 1; i < aFilters.Length; i += 2)
                        lstExtensions.AddRange(aFilters[i].Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));

                    // Search the list of extensions for the response extension
                    bool bCorrectExtension = false;
                    foreach(string strExtension in lstExtensions) {
                        if(String.Compare(strExtension.Trim(), strResponseExtension, true) == 0) {
                            bCorrectExtension = true;
                            break;
                        }
                    }

                    if(!bCorrectExtension)
                        errorList.Add("Error: The response file requires one of the following extensions: {0}", string.Join("; ", lstExtensions.ToArray()));
                }
            }

            return errorList;
        }
    }
}
