/*
 * Tests UiStringTable reading of ini files. UpdateLbl looks up a key in the section named after
 * CurrentUICulture, and the OEM getters read flags from the [OEM] section. Each test instance
 * writes into its own temporary folder. Dispose deletes that folder and restores the UI culture,
 * which the tests change.
 */
using System;
using System.Globalization;
using System.IO;
using DataCenter;
using Xunit;

namespace RalvaNia.Tests
{
    public class UiStringTableTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so each instance gets its own
        /// folder.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "UiStringTableTests" + Guid.NewGuid().ToString("N"));
        readonly CultureInfo culture = CultureInfo.CurrentUICulture;

        public UiStringTableTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // CurrentUICulture is changed in the tests, and restoring it here keeps it from
            // carrying into other tests.
            CultureInfo.CurrentUICulture = culture;
            Directory.Delete(folder, true);
        }

        string WriteIni(string name, string text)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void UpdateLbl_ReadsTheCurrentLanguagesSection_AndAnswersNullForWhatIsMissing()
        {
            // The zh-TW entry has spaces around "=", but the expected "儲存" shows that they are
            // trimmed.
            string path = WriteIni("combokeys.ini", "[en-US]\nsave=Save\n\n[zh-TW]\nsave = 儲存\n");

            CultureInfo.CurrentUICulture = new CultureInfo("zh-TW");

            Assert.Equal("zh-TW", UiStringTable.GetLanguage());
            Assert.Equal("儲存", UiStringTable.UpdateLbl(path, "save"));
            // A missing key returns the string "null", not a null reference; a missing file and a
            // culture with no section (fr-FR) do the same.
            Assert.Equal("null", UiStringTable.UpdateLbl(path, "quit"));
            Assert.Equal("null", UiStringTable.UpdateLbl(Path.Combine(folder, "missing.ini"), "save"));

            CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");

            Assert.Equal("null", UiStringTable.UpdateLbl(path, "save"));
        }

        [Fact]
        public void OemIni_GivesTheKeyboardFeatures_AndOffWhenTheyAreMissing()
        {
            // Support3LedKB=1 reads as true, and TpLightbar=5 reads back as the number 5.
            string path = WriteIni("oem.ini", "[OEM]\nSupport3LedKB=1\nTpLightbar=5\n");
            // Support3LedKB is 1 under [Other] but 0 under [OEM]; the false result shows that only
            // the OEM section is read.
            string other = WriteIni("other.ini", "[Other]\nSupport3LedKB=1\n\n[OEM]\nSupport3LedKB=0\n");

            Assert.True(UiStringTable.GetSupport3LedKB(path));
            Assert.Equal(5, UiStringTable.TpLightbarStatus(path));

            Assert.False(UiStringTable.GetSupport3LedKB(other));
            // With no TpLightbar entry in [OEM] the status is 0; a missing file also gives false
            // for the 3-LED flag.
            Assert.Equal(0, UiStringTable.TpLightbarStatus(other));
            Assert.False(UiStringTable.GetSupport3LedKB(Path.Combine(folder, "missing.ini")));
        }
    }
}
