/*
 * Tests CSVDemographicInfo as a project's choice of file: the events and the header flag that
 * follow assigning the file, XML serialization, opening the file into a provider, and the errors
 * and warnings QueryErrors reports. NewInfo gives each instance settings with the invariant
 * culture.
 */
using BRASATEC.Application;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Xunit;

namespace BRASATEC.Data.IO.Tests {
    public class CSVDemographicInfoTests : TempFiles {
        /// <summary>
        /// The invariant culture keeps the comma as the separator, whatever the machine's locale.
        /// </summary>
        class Settings : IApplicationSettings {
            public CultureInfo CurrentCulture { get { return CultureInfo.InvariantCulture; } }
        }

        CSVDemographicInfo NewInfo() {
            return new CSVDemographicInfo() { ApplicationSettings = new Settings() };
        }

        [Fact]
        public void AssigningTheFileRaisesEventsAndDetectsTheHeader() {
            string path = Write("a.csv", "ID,Age\n1,34\n");
            var info = NewInfo();
            int changes = 0;
            var dirty = new List<DirtyEventArgs>();
            info.DemographicSourceChanged += (s, e) => changes++;
            info.DirtyChanged += (s, e) => dirty.Add(e);

            info.DemographicsFile = path;
            Assert.Equal(1, changes);
            Assert.True(info.HasHeaderRow);
            Assert.True(info.IsDirty);

            // Only the file name changes case while the folder keeps its case, and the test
            // expects no second DemographicSourceChanged for this path.
            info.DemographicsFile = path.ToUpperInvariant().Replace(folder.ToUpperInvariant(), folder);
            Assert.Equal(1, changes);

            info.ClearDirty();
            Assert.False(info.IsDirty);
            // Exactly two events are expected: Dirty from the first assignment and NotDirty from
            // ClearDirty. The assignment that changes only case adds none. Assert.Equal compares
            // these shared static instances.
            Assert.Equal(new[] { DirtyEventArgs.Dirty, DirtyEventArgs.NotDirty }, dirty);
            Assert.True(dirty[0].IsDirty);

            info.DemographicsFile = Write("b.csv", "1,34\n");
            Assert.False(info.HasHeaderRow);
        }

        [Fact]
        public void XmlRoundTripKeepsFileAndHeaderFlag() {
            string path = Write("a.csv", "1,34\n");
            // HasHeaderRow is set to true although the file has no header, so the test can check
            // that serialization keeps the flag as given.
            var info = new CSVDemographicInfo() { XmlDemographicsFile = path, HasHeaderRow = true };
            var serializer = new XmlSerializer(typeof(CSVDemographicInfo));
            var xml = new StringWriter();
            serializer.Serialize(xml, info);

            var read = (CSVDemographicInfo)serializer.Deserialize(new StringReader(xml.ToString()));
            Assert.Equal(path, read.DemographicsFile);
            Assert.True(read.HasHeaderRow);
            // A deserialized object is expected to start not dirty.
            Assert.False(read.IsDirty);
        }

        [Fact]
        public void OpenGivesTheProvider() {
            var info = NewInfo();
            info.DemographicsFile = Write("a.csv", "ID,Age\n1,34\n2,51\n");

            var provider = info.Open(null, CultureInfo.InvariantCulture);
            Assert.Equal("ID", provider.RespondentIDLabel);
            Assert.Equal("51", provider.GetRespondent("2")["Age"]);
        }

        [Fact]
        public void QueryErrorsChecksTheFile() {
            var info = NewInfo();
            info.DemographicsFile = Write("a.csv", "ID,Age\n1,34\n");
            Assert.Empty(info.QueryErrors(null));

            // The test holds the file open with FileShare.Read, and QueryErrors is then expected
            // to report one Warning, not an Error.
            using(new FileStream(info.DemographicsFile, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                var warning = info.QueryErrors(null).Single();
                Assert.Equal(ErrorQueryType.Warning, warning.Type);
                Assert.EndsWith(string.Format("'{0}' is open in another application.", info.DemographicsFile), warning.Message);
            }

            info.DemographicsFile = Write("a.txt", "ID,Age\n1,34\n");
            var error = info.QueryErrors(null).Single();
            Assert.Equal(ErrorQueryType.Error, error.Type);
            // A .txt file gives one Error naming the allowed pattern *.csv.
            Assert.Equal("Error: The response file requires one of the following extensions: *.csv", error.Message);

            info.DemographicsFile = PathOf("missing.csv");
            // A missing file is expected to give a single error.
            Assert.Equal("Error: The demographic data file does not exist.", info.QueryErrors(null).Single().Message);
        }
    }
}
