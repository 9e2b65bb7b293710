using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace DataCenter
{
    /// <summary>
    /// Reads the program's ini files: the captions and tips of combokeys.ini, one section per UI
    /// language, and the keyboard features of oem.ini.
    /// </summary>
    public static class UiStringTable
    {
        /// <summary>
        /// The UI culture's name, for example "en-US"; it names the section UpdateLbl reads.
        /// </summary>
        public static string GetLanguage()
        {
            return CultureInfo.CurrentUICulture.Name;
        }

        /// <summary>
        /// The value of key in the current language's section, or the text "null" when the file,
        /// the section or the key is missing.
        /// </summary>
        public static string UpdateLbl(string iniPath, string key)
        {
            string value = ReadIniValue(iniPath, GetLanguage(), key);

            return value ?? "null";
        }

        /// <summary>
        /// True when oem.ini says Support3LedKB=1 in [OEM].
        /// </summary>
        public static bool GetSupport3LedKB(string iniPath)
        {
            return ReadIniValue(iniPath, "OEM", "Support3LedKB") == "1";
        }

        /// <summary>
        /// The number in [OEM] TpLightbar=, or 0 when it is missing or not a number.
        /// </summary>
        public static int TpLightbarStatus(string iniPath)
        {
            int status;

            if (!int.TryParse(ReadIniValue(iniPath, "OEM", "TpLightbar"), out status))
            {
                return 0;
            }
            return status;
        }

        /// <summary>
        /// Section and key names match without regard to case; the value is trimmed. Null when the
        /// file, the section or the key is missing.
        /// </summary>
        private static string ReadIniValue(string iniPath, string section, string key)
        {
            if (!File.Exists(iniPath))
            {
                return null;
            }

            bool inSection = false;

            foreach (string rawLine in File.ReadAllLines(iniPath, Encoding.UTF8))
            {
                string line = rawLine.Trim();

                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                    continue;
                }

                int equal = line.IndexOf('=');

                if (inSection && equal > 0
                    && string.Equals(line.Substring(0, equal).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(equal + 1).Trim();
                }
            }
            return null;
        }
    }
}
