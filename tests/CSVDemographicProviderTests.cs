/*
 * Tests CSVDemographicProvider: opening a file, saving a copy with CreateFromObject and reopening
 * it, creating a new file from variable definitions, and saving edits to variables and
 * respondents. Files live in the TempFiles folder and use the invariant culture.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace BRASATEC.Data.IO.Tests {
    public class CSVDemographicProviderTests : TempFiles {
        /// <summary>
        /// Comment holds a comma and doubled quotes in row 1 and a line break in row 2, so saving
        /// must quote both fields for the copy to read back the same.
        /// </summary>
        const string Data = "ID,Age,Region,Comment\n1,34,North,\"Hello, \"\"World\"\"\"\n2,51,South,\"two\nlines\"\n";
        static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        [Fact]
        public void SavedCopyOpensToTheSameData() {
            var provider = CSVDemographicProvider.Open(Write("a.csv", Data), Invariant, null, null);
            Assert.Equal("ID", provider.RespondentIDLabel);

            string copy = PathOf("copy.csv");
            CSVDemographicProvider.CreateFromObject(copy, Invariant, provider).Save();
            var reopened = CSVDemographicProvider.Open(copy, Invariant, null, null);

            Assert.Equal("ID", reopened.RespondentIDLabel);
            Assert.Equal(new[] { "Age", "Region", "Comment" }, reopened.DemographicVariables.Select(v => v.Label));
            Assert.Equal(new[] { "1", "2" }, reopened.RespondentIDs);
            Assert.Equal("Hello, \"World\"", reopened.GetRespondent("1")["Comment"]);
            // The line break inside the field survives the round trip because the writer quotes
            // the field and the reader keeps the break.
            Assert.Equal("two\nlines", reopened.GetRespondent("2")["Comment"]);
            Assert.Equal("South", reopened.GetRespondent("2")["Region"]);
        }

        [Fact]
        public void CreateNewSavesMissingValuesAsEmptyCells() {
            string path = PathOf("new.csv");
            // A new file has no header row to take the id label from, and the saved header is
            // expected to start with "Respondent".
            var provider = CSVDemographicProvider.CreateNew(path, Invariant, new[] {
                DemographicVariable.Create(VariableDataType.Continuous, "Age", null),
                DemographicVariable.Create(VariableDataType.Text, "Region", null) });
            provider.SetRespondent("7", new Dictionary<string, string> { { "Age", "34" } });
            provider.Save();

            // Region was never set for respondent 7, so the line is expected to end with an empty
            // cell after the last comma.
            Assert.Equal(new[] { "Respondent,Age,Region", "7,34," }, File.ReadAllLines(path));

            // Creating again at the same path with null variables replaces the earlier file; it is
            // expected to hold only the added Note column and no respondents.
            provider = CSVDemographicProvider.CreateNew(path, Invariant, null);
            provider.AddVariable(DemographicVariable.Create(VariableDataType.Text, "Note", null));
            provider.Save();
            Assert.Equal(new[] { "Respondent,Note" }, File.ReadAllLines(path));
        }

        [Fact]
        public void EditsAreSaved() {
            string path = Write("a.csv", "ID,Age,Region\n1,34,North\n2,51,South\n");
            var provider = CSVDemographicProvider.Open(path, Invariant, null, null);

            provider.RenameVariable("Age", "Years");
            provider.AddVariable(DemographicVariable.Create(VariableDataType.Text, "Note", null));
            provider.RemoveVariable("Region");
            provider.SetRespondent("3", new Dictionary<string, string> { { "Years", "29" }, { "Note", "new" } });
            provider.RenameRespondent("1", "10");
            provider.RemoveRespondent("2");
            provider.Save();

            // In the expected file, Years keeps Age's values, Region is gone, respondent 10 has an
            // empty Note, respondent 2 is removed, and the new respondent 3 comes last.
            Assert.Equal(new[] { "ID,Years,Note", "10,34,", "3,29,new" }, File.ReadAllLines(path));
        }
    }
}
