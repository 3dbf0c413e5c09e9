/*
 * Tests CSVDemographicFile on small files written into the TempFiles folder: opening with and
 * without a header row, reporting a duplicate id, the Analyze summary, finding variable labels,
 * typing columns and the limits on that typing, cancelling, and a semicolon locale saved back
 * through CSVDemographicProvider. Most tests pass the invariant culture, so a comma separates
 * fields and '.' is the decimal point.
 */
using BRASATEC.Application;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace BRASATEC.Data.IO.Tests {
    public class CSVDemographicFileTests : TempFiles {
        /// <summary>
        /// The last row has only two fields, so respondent 3 carries one value; the test below
        /// expects file["3"].Variables to be just "29".
        /// </summary>
        const string Header = "ID,Age,Region\n1,34,North\n2,51,South\n3,29\n";
        static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        /// <summary>
        /// CheckForCancel always answers true, so the first check for cancel stops the work.
        /// </summary>
        class CancelMeter : IProgressMeter {
            public void EnableVisualProgress(bool enable) { }
            public void EnableCancel(bool enable) { }
            public void Begin() { }
            public void End() { }
            public bool CheckForCancel() { return true; }
            public void SetPosition(int position, string message) { }
        }

        [Fact]
        public void OpenReadsHeaderOrDefaultLabels() {
            string path = Write("a.csv", Header);

            var file = CSVDemographicFile.Open(path, true, Invariant, null);
            Assert.Equal("ID", file.RespondentColumnLabel);
            Assert.Equal(new[] { "Age", "Region" }, file.VariableLabels);
            Assert.Equal(3, file.RespondentCount);
            Assert.Equal(2, file.VariableCount);
            Assert.Equal(new[] { "51", "South" }, file["2"].Variables);
            Assert.Equal(new[] { "29" }, file["3"].Variables);

            // Without a header, the "ID,Age,Region" line counts as a respondent (4 in all), and
            // the test expects the labels "Respondent" and Variable1, Variable2 for the two
            // columns after the id.
            file = CSVDemographicFile.Open(path, false, Invariant, null);
            Assert.Equal("Respondent", file.RespondentColumnLabel);
            Assert.Equal(new[] { "Variable1", "Variable2" }, file.VariableLabels);
            Assert.Equal(4, file.RespondentCount);
        }

        [Fact]
        public void OpenReportsDuplicateIdWithItsLine() {
            string path = Write("a.csv", "ID,Age\n1,34\n1,51\n");

            var exc = Assert.Throws<Exception>(() => CSVDemographicFile.Open(path, true, Invariant, null));
            Assert.Contains("On or near line 3: There is a duplicate respondent id", exc.Message);
        }

        [Fact]
        public void AnalyzeSummarizesOrGivesTheOpenError() {
            string path = Write("a.csv", Header);

            // The expected summary counts 3 cases and 2 variables, because the ID column is not a
            // variable; each label is indented six spaces and every line ends with "\n".
            Assert.Equal(string.Format("Summary of {0}\n   Number of cases: 3\n   Number of variables per case: 2\n" +
                "   The file contains these variable labels:\n      Age\n      Region\n", path),
                CSVDemographicFile.Analyze(path, Invariant, null));
            // A file holding only the ID column has no variable labels, and the summary is
            // expected to say so.
            Assert.Contains("The file does not contain labels.", CSVDemographicFile.Analyze(Write("b.csv", "ID\n1\n"), Invariant, null));

            string missing = PathOf("missing.csv");
            // A missing file gives the open error back as text rather than throwing.
            Assert.StartsWith(string.Format("The file '{0}' could not be opened.", missing), CSVDemographicFile.Analyze(missing, Invariant, null));
        }

        [Fact]
        public void GetVariableLabelsFromHeaderOrNumericRow() {
            Assert.Equal(new[] { "Age", "Region" }, CSVDemographicFile.GetVariableLabels(Write("a.csv", Header), Invariant));
            // The row "101,34,2" is read as data, so the labels are generated for the two columns
            // after the id.
            Assert.Equal(new[] { "Variable1", "Variable2" }, CSVDemographicFile.GetVariableLabels(Write("b.csv", "101,34,2\n"), Invariant));
            // An empty file is expected to give an empty array, not null.
            Assert.Empty(CSVDemographicFile.GetVariableLabels(Write("c.csv", ""), Invariant));
        }

        [Fact]
        public void BuildDemographicInfoDetectsLabelsAndTypes() {
            // Column values: Group 2, 10 and 1; Score 1.5, -3 and 7; Region North, South and
            // North; Comment "Fine, thanks" (quoted because it holds the comma), "ok!" and "yes";
            // Empty blank in every row. The expected types follow below.
            string path = Write("a.csv", "ID,Group,Score,Region,Comment,Empty\n" +
                "1,2,1.5,North,\"Fine, thanks\",\n2,10,-3,South,ok!,\n3,1,7,North,yes,\n");

            bool labels = false;
            var variables = CSVDemographicFile.BuildDemographicInfo(path, Invariant, null, ref labels);
            Assert.True(labels);
            Assert.Equal(new[] { "Group", "Score", "Region", "Comment", "Empty" }, variables.Select(v => v.Label));
            Assert.Equal(new[] { VariableDataType.Categorical, VariableDataType.Continuous, VariableDataType.Categorical,
                VariableDataType.Text, VariableDataType.Text }, variables.Select(v => v.DataType));
            // Categories are expected in text order, so "10" comes before "2".
            Assert.Equal(new[] { "1", "10", "2" }, variables[0].Categories.Select(c => c.Value));
            Assert.Equal(new[] { "North", "South" }, variables[2].Categories.Select(c => c.Label));

            // The same labels variable is passed again by ref; the first row "1,2,North" is read
            // as data, so it comes back false.
            variables = CSVDemographicFile.BuildDemographicInfo(Write("b.csv", "1,2,North\n2,3,South\n"), Invariant, null, ref labels);
            Assert.False(labels);
            Assert.Equal(new[] { "Variable1", "Variable2" }, variables.Select(v => v.Label));
        }

        [Fact]
        public void BuildDemographicInfoLimitsDistinctValuesAndLength() {
            var text = new StringBuilder("ID,Many,Words,Long,Short\n");
            // Each of the 101 rows gives Many and Words a distinct value, Long a 50-character
            // value and Short a 49-character one.
            for(int i = 1; i <= 101; i++)
                text.AppendFormat("{0},{0},w{0},{1},{2}\n", i, new string('a', 50), new string('b', 49));

            bool labels = false;
            var variables = CSVDemographicFile.BuildDemographicInfo(Write("a.csv", text.ToString()), Invariant, null, ref labels);
            // The expected types mean that 101 distinct values are too many for a categorical
            // column, and that a 50-character value is too long for one while 49 characters is
            // not.
            Assert.Equal(new[] { VariableDataType.Continuous, VariableDataType.Text, VariableDataType.Text, VariableDataType.Categorical },
                variables.Select(v => v.DataType));
        }

        [Fact]
        public void BuildDemographicInfoGivesNullWhenCanceled() {
            bool labels = false;
            // Cancelling is expected to give null rather than throw.
            Assert.Null(CSVDemographicFile.BuildDemographicInfo(Write("a.csv", Header), Invariant, new CancelMeter(), ref labels));
        }

        [Fact]
        public void SemicolonLocaleReadsAndWrites() {
            // de-DE uses ';' as its list separator and ',' as its decimal point, so "1,5" is one
            // field.
            var german = new CultureInfo("de-DE");
            string path = Write("a.csv", "ID;Wert;Gruppe\n1;1,5;2\n2;-2,25;3\n");

            bool labels = false;
            var variables = CSVDemographicFile.BuildDemographicInfo(path, german, null, ref labels);
            Assert.True(labels);
            // Wert holds 1,5 and -2,25 and is expected to be Continuous; Gruppe holds 2 and 3 and
            // is expected to be Categorical.
            Assert.Equal(new[] { VariableDataType.Continuous, VariableDataType.Categorical }, variables.Select(v => v.DataType));

            string copy = PathOf("copy.csv");
            CSVDemographicProvider.CreateFromObject(copy, german, CSVDemographicProvider.Open(path, german, null, null)).Save();
            // The copy must match the source text exactly; "1,5" stays unquoted because only the
            // separator ';', a quote or a line break makes the writer add quotes.
            Assert.Equal(File.ReadAllText(path), File.ReadAllText(copy));
        }
    }
}
