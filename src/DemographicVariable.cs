/*
 * The demographic model: how a column is typed, the variable built for it, and the interfaces
 * through which providers and a project's file choice hand out demographic data.
 */
using BRASATEC.Application;
using System.Collections.Generic;
using System.Globalization;

namespace BRASATEC.Data.IO {
    public enum VariableDataType {
        Text,
        Continuous,
        Categorical
    }

    /// <summary>
    /// A demographic variable: its label, how its values are typed and, for a categorical
    /// variable, its categories.
    /// </summary>
    public class DemographicVariable {
        DemographicVariable() {
        }

        /// <summary>
        /// Creates a variable; categories may be null for a Text or Continuous variable.
        /// </summary>
        public static DemographicVariable Create(VariableDataType type, string label, List<Category> categories) {
            return new DemographicVariable() { DataType = type, Label = label, Categories = categories };
        }

        public string Label { get; set; }
        public VariableDataType DataType { get; private set; }
        public List<Category> Categories { get; private set; }

        /// <summary>
        /// One category of a categorical variable.
        /// </summary>
        public class Category {
            public string Label { get; set; }
            public string Value { get; set; }
        }
    }

    /// <summary>
    /// A source of demographic data: the variables, and each respondent's (variable label, value)
    /// pairs.
    /// </summary>
    public interface IDemographicProvider {
        IEnumerable<DemographicVariable> DemographicVariables { get; }
        IEnumerable<string> RespondentIDs { get; }
        Dictionary<string, string> GetRespondent(string id);
    }

    /// <summary>
    /// A demographic provider read from a file, whose first column holds the respondent ids.
    /// </summary>
    public interface IDemographicFileProvider : IDemographicProvider {
        string RespondentIDLabel { get; }
    }

    public interface IDemographicVariableInfo {
        bool SupportsVariableInfo { get; }
    }

    /// <summary>
    /// A project's choice of demographics file, opened into a provider.
    /// </summary>
    public interface IDemographicFileInfo {
        IDemographicFileProvider Open(IProgressMeter progress, CultureInfo locale);
    }
}
