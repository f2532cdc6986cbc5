/*
 * Holds static helpers for the launcher: translated text lookup, zip extraction, a registry read
 * of the installer language, and logo and icon image handling. The translation table is shared
 * static state. UpdateLangSetting replaces it, and until it runs, getWords returns only ids. The
 * image helpers chain together: bitmapToBitmapImage encodes a GDI+ bitmap to PNG bytes and passes
 * them to byteToBitmapImage to get a WPF image.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using CommonData;
using Microsoft.Win32;

namespace Helper
{
    public static class Helper
    {
        public static string SQLiteUnpackDirectory;
        public static string ACPunpackDirectory;
        public static string REBunpackDirectory;
        public static string ETICSunpackDirectory;
        public static string MUunpackDirectory;

        /// <summary>
        /// Maps text ids to their translated text for the current language.
        /// </summary>
        static Dictionary<string, string> words = new Dictionary<string, string>();
        static bool debug;

        public static void UpdateLangSetting(Language language, List<LanguageText> texts, bool isDebug)
        {
            // Building a fresh dictionary drops every id of the previous language, and a duplicate
            // ID in texts keeps its last text.
            words = new Dictionary<string, string>();
            foreach (LanguageText text in texts) words[text.ID] = text.Text;
            debug = isDebug;
        }

        public static string getWords(string id)
        {
            string text;
            // An unknown id falls back to itself, so "118" gives "118". In debug mode the id is
            // prefixed, so "3" with text "File" gives "[3] File".
            if (!words.TryGetValue(id, out text)) text = id;
            return debug ? "[" + id + "] " + text : text;
        }

        public static void unzipAll(string zip, string folder)
        {
            // Creates the folder if it is missing and throws if a file it would write already
            // exists there.
            ZipFile.ExtractToDirectory(zip, folder);
        }

        public static CultureInfo getInstallerLanguage(string name)
        {
            // OpenSubKey gives null for an absent key, so a missing key or value returns null
            // rather than a culture.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\" + name))
            {
                object lcid = key?.GetValue("Installer Language");
                return lcid == null ? null : new CultureInfo(Convert.ToInt32(lcid));
            }
        }

        public static BitmapImage byteToBitmapImage(byte[] bytes)
        {
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            // OnLoad reads the whole stream during EndInit, so the image does not depend on the
            // MemoryStream afterwards.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.StreamSource = new MemoryStream(bytes);
            image.EndInit();
            return image;
        }

        public static BitmapImage bitmapToBitmapImage(Bitmap bitmap)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // PNG keeps the alpha channel, so transparency from ImageBackgroundPolish survives
                // the conversion.
                bitmap.Save(stream, ImageFormat.Png);
                return byteToBitmapImage(stream.ToArray());
            }
        }

        public static Color GetLogoColor(byte[] logo)
        {
            using (Bitmap bitmap = new Bitmap(new MemoryStream(logo)))
            {
                // The top-left pixel is taken as the logo's background colour.
                return bitmap.GetPixel(0, 0);
            }
        }

        public static Bitmap ImageBackgroundPolish(Bitmap image)
        {
            Bitmap polished = new Bitmap(image);
            // Works on a copy, so the caller's bitmap is left unchanged; every pixel matching the
            // corner colour becomes transparent, including any inside the logo.
            polished.MakeTransparent(polished.GetPixel(0, 0));
            return polished;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        static extern IntPtr ExtractIcon(IntPtr instance, string file, int index);

        public static void ExtractIcon(string name, string folder, int index)
        {
            // Reads the icon at index from BaseDirectory + name + ".exe" and saves it as the
            // lowercased name plus "Icon.ico", so "ACP" gives "acpIcon.ico".
            using (Icon icon = Icon.FromHandle(ExtractIcon(IntPtr.Zero, AppDomain.CurrentDomain.BaseDirectory + name + ".exe", index)))
            using (FileStream file = File.Create(Path.Combine(folder, name.ToLower() + "Icon.ico")))
            {
                icon.Save(file);
            }
        }
    }
}
