/*
 * Checks the byte counts that MemoryFile.Write returns and its buffer after it grows past an
 * initial size of 4.
 */
using System;
using System.Linq;
using System.Text;
using Xunit;

namespace BRASATEC.Data.IO.Tests {
    public class MemoryFileTests {
        [Fact]
        public void WritesValuesAcrossGrowth() {
            var file = new MemoryFile(4);
            Assert.Equal(4u, file.Write(7));
            // A string is written as a 4-byte length followed by its UTF-8 bytes; "abé" takes 4
            // bytes because é needs two, giving 8.
            Assert.Equal(8u, file.Write("abé"));
            Assert.Equal(1u, file.Write(true));
            Assert.Equal(8u, file.Write(2.5));

            byte[] expected = BitConverter.GetBytes(7).Concat(BitConverter.GetBytes(4)).Concat(Encoding.UTF8.GetBytes("abé"))
                .Concat(BitConverter.GetBytes(true)).Concat(BitConverter.GetBytes(2.5)).ToArray();
            // 4 + 8 + 1 + 8 = 21 bytes in all.
            Assert.Equal(21u, file.Length);
            Assert.Equal(expected, file.BufferContents);
        }
    }
}
