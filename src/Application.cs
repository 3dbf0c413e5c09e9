/*
 * The application contracts that the demographics classes use: the progress meter and settings the
 * caller hands in, and the dirty-flag and error-query interfaces that CSVDemographicInfo implements.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace BRASATEC.Application {
    /// <summary>
    /// A progress meter handed in by the caller; the library's classes accept null for none.
    /// </summary>
    public interface IProgressMeter {
        void EnableVisualProgress(bool enable);
        void EnableCancel(bool enable);
        void Begin();
        void End();
        /// <summary>
        /// Gets whether the user has asked to cancel.
        /// </summary>
        bool CheckForCancel();
        void SetPosition(int position, string message);
    }

    /// <summary>
    /// The application settings handed in by the caller.
    /// </summary>
    public interface IApplicationSettings {
        CultureInfo CurrentCulture { get; }
    }

    /// <summary>
    /// An object that needs the application settings before use.
    /// </summary>
    public interface IRequireApplicationSettings {
        IApplicationSettings ApplicationSettings { get; set; }
    }

    public delegate void DirtyEventHandler(object sender, DirtyEventArgs e);

    /// <summary>
    /// Tells whether the object that raised DirtyChanged is now dirty.
    /// </summary>
    public class DirtyEventArgs : EventArgs {
        public static readonly DirtyEventArgs Dirty = new DirtyEventArgs(true);
        public static readonly DirtyEventArgs NotDirty = new DirtyEventArgs(false);

        DirtyEventArgs(bool isDirty) {
            this.IsDirty = isDirty;
        }

        public bool IsDirty { get; private set; }
    }

    /// <summary>
    /// An object that keeps a dirty flag and reports its changes.
    /// </summary>
    public interface ISupportDirtyEvents {
        event DirtyEventHandler DirtyChanged;
        bool IsDirty { get; }
        void SetDirty();
        void ClearDirty();
    }

    public enum ErrorQueryType {
        Error,
        Warning
    }

    /// <summary>
    /// One problem found by an error query.
    /// </summary>
    public class ErrorQueryInfo {
        public ErrorQueryInfo(ErrorQueryType type, string message) {
            this.Type = type;
            this.Message = message;
        }

        public ErrorQueryType Type { get; private set; }
        public string Message { get; private set; }
    }

    /// <summary>
    /// The problems found by an error query, each message formatted from its arguments.
    /// </summary>
    public class ErrorQueryList : List<ErrorQueryInfo> {
        /// <summary>
        /// Adds an error.
        /// </summary>
        public void Add(string format, params object[] args) {
            Add(ErrorQueryType.Error, format, args);
        }

        /// <summary>
        /// Adds a problem of the given type.
        /// </summary>
        public void Add(ErrorQueryType type, string format, params object[] args) {
            base.Add(new ErrorQueryInfo(type, string.Format(format, args)));
        }
    }

    /// <summary>
    /// An object that can report the problems that would keep it from being used.
    /// </summary>
    public interface ISupportErrorQueries {
        IEnumerable<ErrorQueryInfo> QueryErrors(object obj);
    }
}
