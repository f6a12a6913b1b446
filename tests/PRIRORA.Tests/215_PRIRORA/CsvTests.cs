using System;
using System.IO;
using PRIRORA.TalbeVik.Platform.FileSystem;
using Xunit;

namespace PRIRORA.Tests.TalbeVikPlatform
{
    public class CsvTests : IDisposable
    {
        private readonly string path = Path.Combine(Path.GetTempPath(), "215-csv-" + Guid.NewGuid().ToString("N") + ".csv");

        public void Dispose()
        {
            File.Delete(path);
        }

        [Fact]
        public void RowsWrittenAreReadBackWithQuotedFieldsIntact()
        {
            using (var writer = new CsvDataWriter(path, true))
            {
                writer.WriteRowData(new[] { "name", "note" });
                writer.WriteRowData(new[] { "Kick, In", "say \"hi\"" });
            }

            var data = new CsvDataReader(path).ReadDataFromFile();

            Assert.Equal(2, data.NumRows);
            Assert.Equal(new[] { "Kick, In", "say \"hi\"" }, data.Data[1]);
        }

        [Fact]
        public void OnlyFieldsThatNeedItAreQuoted()
        {
            using (var writer = new CsvDataWriter(path, true))
            {
                writer.WriteRowData(new[] { "plain", "a,b", null });
            }

            Assert.Equal("plain,\"a,b\",", File.ReadAllLines(path)[0]);
        }

        [Fact]
        public void FieldOfOnlyALineBreakIsQuotedAndKeepsTheRowWhole()
        {
            using (var writer = new CsvDataWriter(path, true))
            {
                writer.WriteRowData(new[] { "x", "\r\n", "y" });
            }

            Assert.Equal("x,\"\r\n\",y" + Environment.NewLine, File.ReadAllText(path));
            var data = new CsvDataReader(path).ReadDataFromFile();
            Assert.Equal(1, data.NumRows);
            Assert.Equal("y", data.Data[0][2]);
        }

        [Fact]
        public void MissingOrEmptyFileGivesNoData()
        {
            Assert.Null(new CsvDataReader(path).ReadDataFromFile());
            File.WriteAllText(path, "");
            Assert.Null(new CsvDataReader(path).ReadDataFromFile());
        }

        [Fact]
        public void NullRowIsRefused()
        {
            using (var writer = new CsvDataWriter(path, true))
            {
                Assert.Throws<ArgumentNullException>(() => writer.WriteRowData(null));
            }
        }
    }
}
