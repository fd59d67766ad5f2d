/*
 * Checks two lookups in the common server library: captions read from translation files for the
 * current thread culture, and brand settings with the help file path. The translation test writes
 * its own files beside the test binaries and clears the translation cache after each culture
 * switch. It then restores the culture and clears the cache again in a finally block.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using CommonServersLib.Brands;
using CommonServersLib.Translations;
using Xunit;

namespace BackEnd.Tests
{
    public class CommonServersLibTests
    {
        private static readonly string[] Prefixes = { "Alarms", "Captions", "Exceptions", "Messages", "Properties", "Logs", "Traps", "Smtp" };

        /// <summary>
        /// For each of the eight groups, writes a file named
        /// &lt;group&gt;Resources_&lt;language&gt;.json in that group's folder under
        /// App_Data/Translations. Each file holds one Title entry with the given caption and an
        /// empty format.
        /// </summary>
        private static void WriteTranslations(string language, string caption)
        {
            foreach (string prefix in Prefixes)
            {
                string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "Translations", prefix);
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, prefix + "Resources_" + language + ".json"),
                    "{ \"Title\": { \"value\": \"" + caption + "\", \"format\": \"\" } }");
            }
        }

        [Fact]
        public void TranslationsComeFromTheFileOfTheThreadCultureAndReloadAfterClear()
        {
            WriteTranslations("de-DE", "Titel");
            WriteTranslations("zh_Hans", "标题");
            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                TranslationManager.ClearResources();
                Assert.Equal("Titel", TranslationManager.GetCaption("Title"));
                Assert.Null(TranslationManager.GetCaption("Missing"));

                // The browser's "zh" is looked up as zh_Hans, after the cache is cleared.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("zh");
                // The culture is now zh, but the cache still holds the de-DE captions, so the old
                // caption comes back until ClearResources runs.
                Assert.Equal("Titel", TranslationManager.GetCaption("Title"));
                TranslationManager.ClearResources();
                Assert.Equal("标题", TranslationManager.GetCaption("Title"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = saved;
                TranslationManager.ClearResources();
            }
        }

        [Fact]
        public void BrandSettingsAndHelpPathPerLanguage()
        {
            Assert.False(string.IsNullOrEmpty(BrandConfManager.Instance.Read(BrandConfManager.BRAND_NAME)));
            Assert.Equal("Help/en-us/index.html", BrandConfManager.Instance.GetHelpFilePath("en-US"));
            // Without a language the {lang} placeholder stays in the path; with en-US the path
            // segment becomes en-us.
            Assert.Equal("Help/{lang}/index.html", BrandConfManager.Instance.GetHelpFilePath());
        }
    }
}
