/*
 * Tests SQLiteData.Load both on a database built from launcher.sql plus inserted rows and on a
 * folder with no database.
 */
using System.IO;
using Launcher.Data;
using Xunit;

namespace Launcher.Tests
{
    public class SQLiteDataTests
    {
        [Fact]
        public void LoadReadsTheCompanyAndItsPrograms()
        {
            // The company logo columns are empty blobs, ACP is flagged 1 with a two-byte logo, REB
            // is flagged 0, and MUF has no row. The asserts expect an empty array for the empty
            // logo and false for the flag of REB and of the missing MUF.
            string folder = TestDatabase.Create("INSERT INTO Company VALUES (1, 'Sample', 'secret', 'Sample Launcher', X'', X'');"
                + "INSERT INTO Program VALUES ('ACP', 1, 'ACP.dll', 'Acp Suite', X'0102'), ('REB', 0, 'REB.dll', 'Reb', NULL);");
            SQLiteData data = new SQLiteData();

            data.Load(folder);

            Assert.Equal(1, data.ID);
            Assert.Equal("Sample Launcher", data.launcherName);
            Assert.Empty(data.CompanyLogo);
            Assert.True(data.AbilitationACP);
            Assert.Equal("ACP.dll", data.DllACP);
            Assert.Equal("Acp Suite", data.ACPName);
            Assert.Equal(new byte[] { 1, 2 }, data.ACP_button_logo);
            Assert.False(data.AbilitationREB);
            Assert.False(data.AbilitationMUF);
        }

        [Fact]
        public void LoadOfAFolderWithNoDatabaseThrowsFileNotFound()
        {
            // A fresh folder holds no launcher.sqlite, so Load is expected to throw
            // FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => new SQLiteData().Load(TestDatabase.NewFolder()));
        }
    }
}
