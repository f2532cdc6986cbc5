/*
 * Tests Helper's translation lookup, zip extraction and logo background handling, using throwaway
 * folders from TestDatabase. The lookup test relies on Helper's static state, so each
 * UpdateLangSetting call changes what the following getWords calls return.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using CommonData;
using Xunit;

namespace Launcher.Tests
{
    public class HelperTests
    {
        [Fact]
        public void getWordsGivesTheTextOfTheIdTheIdItselfAndTheIdInDebugMode()
        {
            List<LanguageText> texts = new List<LanguageText> { new LanguageText { ID = "3", Text = "File" } };

            Helper.Helper.UpdateLangSetting(new Language { ID = 2, Code = "EN" }, texts, false);
            Assert.Equal("File", Helper.Helper.getWords("3"));
            // An id with no text entry comes back unchanged.
            Assert.Equal("118", Helper.Helper.getWords("118"));

            Helper.Helper.UpdateLangSetting(new Language { ID = 2, Code = "EN" }, texts, true);
            Assert.Equal("[3] File", Helper.Helper.getWords("3"));
        }

        [Fact]
        public void unzipAllExtractsTheWholeZipIntoANewFolder()
        {
            // The zip is built in code with one entry, so the test needs no prepared file.
            string zip = Path.Combine(TestDatabase.NewFolder(), "datafile-1.0-1-1.zip");
            using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            using (StreamWriter writer = new StreamWriter(archive.CreateEntry("launcher.sqlite").Open()))
            {
                writer.Write("data");
            }
            // The "ACP" folder does not exist yet; unzipAll has to create it.
            string folder = Path.Combine(TestDatabase.NewFolder(), "ACP");

            Helper.Helper.unzipAll(zip, folder);

            Assert.Equal("data", File.ReadAllText(Path.Combine(folder, "launcher.sqlite")));
        }

        [Fact]
        public void LogoColorIsTheBackgroundThatPolishMakesTransparent()
        {
            // A 3x3 white bitmap with a red centre makes white the top-left, background colour.
            Bitmap logo = new Bitmap(3, 3);
            using (Graphics graphics = Graphics.FromImage(logo)) graphics.Clear(Color.White);
            logo.SetPixel(1, 1, Color.Red);
            MemoryStream png = new MemoryStream();
            logo.Save(png, ImageFormat.Png);

            Assert.Equal(Color.White.ToArgb(), Helper.Helper.GetLogoColor(png.ToArray()).ToArgb());
            Bitmap polished = Helper.Helper.ImageBackgroundPolish(logo);
            // Alpha 0 at the corner shows the white background became transparent, while the red
            // centre keeps its colour.
            Assert.Equal(0, polished.GetPixel(0, 0).A);
            Assert.Equal(Color.Red.ToArgb(), polished.GetPixel(1, 1).ToArgb());
        }
    }
}
