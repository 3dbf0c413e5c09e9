using System;
using System.IO;

namespace BRASATEC.Data.IO.Tests {
    /// <summary>
    /// A temporary folder for the files a test writes, removed when the test ends.
    /// </summary>
    public class TempFiles : IDisposable {
        protected readonly string folder = Directory.CreateTempSubdirectory().FullName;

        protected string Write(string name, string text) {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        protected string PathOf(string name) {
            return Path.Combine(folder, name);
        }

        public void Dispose() {
            Directory.Delete(folder, true);
        }
    }
}
