/*
 * Translates between numeric key codes and readable key names through a single list of code/name
 * pairs chosen once by the constructor. Codes are stored as decimal strings. GetKeyDisplay turns
 * its integer argument into text before comparing, and GetKeyCode parses the stored text back into
 * a number. Both lookups scan the list from its end with FindLastIndex, so when a code or a name
 * appears twice, the entry placed later wins. Neither lookup changes the list. Results depend only
 * on which table the constructor built and on anything a caller later does to the public list.
 */
using System;
using System.Collections.Generic;

namespace DataCenter
{
    /// <summary>
    /// Holds one table per instance, since each construction builds a fresh list.
    /// </summary>
    public class HookKeysTable
    {
        /// <summary>
        /// Stays empty unless the constructor builds a table for the chosen language.
        /// </summary>
        public List<KeysTableStruct> KeysTableList;

        #region Constructure
        /// <summary>
        /// Both branches assign a list, so KeysTableList is non-null once construction ends, and
        /// the lookups call FindLastIndex on it without a null check.
        /// </summary>
        public HookKeysTable(KeyLanguage language)
        {
            // Only usa builds a table; for uk, pa and jp KeysTableList stays empty, so every
            // lookup finds nothing.
            switch (language)
            {
                case KeyLanguage.usa:
                    KeysTableList = CreateUsaTable();
                    break;

                default:
                    // An empty list rather than null means lookups on these languages return their
                    // not-found values instead of throwing.
                    KeysTableList = new List<KeysTableStruct>();
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Returns the name of the last entry whose code text equals KeyCode.ToString(). For
        /// example, 65 becomes "65" and yields "A". The code 13 is listed for both "ENTER" and "NUM
        /// ENTER", so 13 yields "NUM ENTER". Likewise, 46 yields "DEL" rather than "NUM .".
        /// </summary>
        public string GetKeyDisplay(int KeyCode)
        {
            // FindLastIndex walks from the last element toward the first and returns the first
            // index the predicate accepts, which is why later duplicates take precedence.
            int IndexCount = KeysTableList.FindLastIndex(delegate(KeysTableStruct _i)
            {
                // String.Equals is an exact, case-sensitive ordinal comparison, so only the plain
                // decimal form written by ToString matches the stored codes.
                return (_i.KeyCode.Equals(KeyCode.ToString()));
            });
            if (IndexCount != -1)
            {
                return KeysTableList[IndexCount].KeyDisplay;
            }
            // The empty string is the not-found result, for unknown codes and for every call on an
            // empty table, so callers cannot tell a missing key from an entry whose name is empty.
            return "";
        }

        /// <summary>
        /// Finds the last entry whose name matches KeyDisplay exactly, including case, and returns
        /// its code. For example, "/" is listed for 191 and later for 111, so GetKeyCode("/")
        /// returns 111. In the same way, "-" returns 109 rather than 189. A round trip therefore
        /// need not come back to its start: 189 gives "-", which gives 109.
        /// </summary>
        public int GetKeyCode(string KeyDisplay)
        {
            int IndexCount = KeysTableList.FindLastIndex(delegate(KeysTableStruct _i)
            {
                return (_i.KeyDisplay.Equals(KeyDisplay));
            });
            if (IndexCount != -1)
            {
                // Convert.ToInt16 parses the stored text, so "123" becomes 123, which is then
                // widened to int. Every code in the shown table is at most 255, well within the
                // short range. A stored code that is not numeric would throw FormatException, and
                // one above 32767 would throw OverflowException.
                return Convert.ToInt16(KeysTableList[IndexCount].KeyCode);
            }
            // Callers must check for -1 before using the result as a key code, since it is
            // returned for unknown names and whenever the table is empty.
            return -1;
        }

        /// <summary>
        /// Entry order decides which duplicate FindLastIndex picks, so moving or adding entries can
        /// change lookup results.
        /// </summary>
        private static List<KeysTableStruct> CreateUsaTable()
        {
            // A new list is built on every call, so instances never share entries, and changes one
            // instance makes to its KeysTableList do not reach another.
            return new List<KeysTableStruct>()
            {

                #region USA KEYBOARD TABLE
                new KeysTableStruct() { KeyCode = "49" , KeyDisplay = "1"}, 
                new KeysTableStruct() { KeyCode = "50" , KeyDisplay = "2"}, 
                new KeysTableStruct() { KeyCode = "51" , KeyDisplay = "3"}, 
                new KeysTableStruct() { KeyCode = "52" , KeyDisplay = "4"}, 
                new KeysTableStruct() { KeyCode = "53" , KeyDisplay = "5"}, 
                new KeysTableStruct() { KeyCode = "54" , KeyDisplay = "6"}, 
                new KeysTableStruct() { KeyCode = "55" , KeyDisplay = "7"}, 
                new KeysTableStruct() { KeyCode = "56" , KeyDisplay = "8"}, 
                new KeysTableStruct() { KeyCode = "57" , KeyDisplay = "9"}, 
                new KeysTableStruct() { KeyCode = "48" , KeyDisplay = "0"}, 
                new KeysTableStruct() { KeyCode = "189" , KeyDisplay = "-"}, 
                new KeysTableStruct() { KeyCode = "187" , KeyDisplay = "="}, 
                new KeysTableStruct() { KeyCode = "81" , KeyDisplay = "Q"}, 
                new KeysTableStruct() { KeyCode = "87" , KeyDisplay = "W"}, 
                new KeysTableStruct() { KeyCode = "69" , KeyDisplay = "E"}, 
                new KeysTableStruct() { KeyCode = "82" , KeyDisplay = "R"}, 
                new KeysTableStruct() { KeyCode = "84" , KeyDisplay = "T"}, 
                new KeysTableStruct() { KeyCode = "89" , KeyDisplay = "Y"}, 
                new KeysTableStruct() { KeyCode = "85" , KeyDisplay = "U"}, 
                new KeysTableStruct() { KeyCode = "73" , KeyDisplay = "I"}, 
                new KeysTableStruct() { KeyCode = "79" , KeyDisplay = "O"}, 
                new KeysTableStruct() { KeyCode = "80" , KeyDisplay = "P"}, 
                new KeysTableStruct() { KeyCode = "219" , KeyDisplay = "["}, 
                new KeysTableStruct() { KeyCode = "221" , KeyDisplay = "]"}, 
                new KeysTableStruct() { KeyCode = "220" , KeyDisplay = "\\"}, 
                new KeysTableStruct() { KeyCode = "8" , KeyDisplay = "BACKSPACE"}, 
                new KeysTableStruct() { KeyCode = "192" , KeyDisplay = "`"}, 
                new KeysTableStruct() { KeyCode = "9" , KeyDisplay = "TAB"}, 
                new KeysTableStruct() { KeyCode = "20" , KeyDisplay = "CAPS LOCK"}, 
                new KeysTableStruct() { KeyCode = "160" , KeyDisplay = "LEFT SHIFT"}, 
                new KeysTableStruct() { KeyCode = "162" , KeyDisplay = "LEFT CTRL"}, 
                new KeysTableStruct() { KeyCode = "65" , KeyDisplay = "A"}, 
                new KeysTableStruct() { KeyCode = "83" , KeyDisplay = "S"}, 
                new KeysTableStruct() { KeyCode = "68" , KeyDisplay = "D"}, 
                new KeysTableStruct() { KeyCode = "70" , KeyDisplay = "F"}, 
                new KeysTableStruct() { KeyCode = "71" , KeyDisplay = "G"}, 
                new KeysTableStruct() { KeyCode = "72" , KeyDisplay = "H"}, 
                new KeysTableStruct() { KeyCode = "74" , KeyDisplay = "J"}, 
                new KeysTableStruct() { KeyCode = "75" , KeyDisplay = "K"}, 
                new KeysTableStruct() { KeyCode = "76" , KeyDisplay = "L"}, 
                new KeysTableStruct() { KeyCode = "186" , KeyDisplay = ";"}, 
                new KeysTableStruct() { KeyCode = "222" , KeyDisplay = "'"}, 
                new KeysTableStruct() { KeyCode = "13" , KeyDisplay = "ENTER"}, 
                new KeysTableStruct() { KeyCode = "90" , KeyDisplay = "Z"}, 
                new KeysTableStruct() { KeyCode = "88" , KeyDisplay = "X"}, 
                new KeysTableStruct() { KeyCode = "67" , KeyDisplay = "C"}, 
                new KeysTableStruct() { KeyCode = "86" , KeyDisplay = "V"}, 
                new KeysTableStruct() { KeyCode = "66" , KeyDisplay = "B"}, 
                new KeysTableStruct() { KeyCode = "78" , KeyDisplay = "N"}, 
                new KeysTableStruct() { KeyCode = "77" , KeyDisplay = "M"}, 
                new KeysTableStruct() { KeyCode = "188" , KeyDisplay = ","}, 
                new KeysTableStruct() { KeyCode = "190" , KeyDisplay = "."}, 
                new KeysTableStruct() { KeyCode = "191" , KeyDisplay = "/"}, 
                new KeysTableStruct() { KeyCode = "161" , KeyDisplay = "RIGHT SHIFT"}, 
                new KeysTableStruct() { KeyCode = "91" , KeyDisplay = "WINDOW KEY"}, 
                new KeysTableStruct() { KeyCode = "164" , KeyDisplay = "LEFT ALT"}, 
                new KeysTableStruct() { KeyCode = "32" , KeyDisplay = "SPACE"}, 
                new KeysTableStruct() { KeyCode = "165" , KeyDisplay = "RIGHT ALT"}, 
                new KeysTableStruct() { KeyCode = "93" , KeyDisplay = "MENU"}, 
                new KeysTableStruct() { KeyCode = "163" , KeyDisplay = "RIGHT CTRL"}, 
                new KeysTableStruct() { KeyCode = "37" , KeyDisplay = "←"}, 
                new KeysTableStruct() { KeyCode = "38" , KeyDisplay = "↑"}, 
                new KeysTableStruct() { KeyCode = "40" , KeyDisplay = "↓"}, 
                new KeysTableStruct() { KeyCode = "39" , KeyDisplay = "→"}, 
                new KeysTableStruct() { KeyCode = "144" , KeyDisplay = "NUM LOCK"}, 
                new KeysTableStruct() { KeyCode = "111" , KeyDisplay = "/"}, 
                new KeysTableStruct() { KeyCode = "106" , KeyDisplay = "*"}, 
                new KeysTableStruct() { KeyCode = "109" , KeyDisplay = "-"}, 
                new KeysTableStruct() { KeyCode = "103" , KeyDisplay = "NUM 7"}, 
                new KeysTableStruct() { KeyCode = "104" , KeyDisplay = "NUM 8"}, 
                new KeysTableStruct() { KeyCode = "105" , KeyDisplay = "NUM 9"}, 
                new KeysTableStruct() { KeyCode = "100" , KeyDisplay = "NUM 4"}, 
                new KeysTableStruct() { KeyCode = "101" , KeyDisplay = "NUM 5"}, 
                new KeysTableStruct() { KeyCode = "102" , KeyDisplay = "NUM 6"}, 
                new KeysTableStruct() { KeyCode = "97" , KeyDisplay = "NUM 1"}, 
                new KeysTableStruct() { KeyCode = "98" , KeyDisplay = "NUM 2"}, 
                new KeysTableStruct() { KeyCode = "99" , KeyDisplay = "NUM 3"}, 
                new KeysTableStruct() { KeyCode = "96" , KeyDisplay = "NUM 0"}, 
                new KeysTableStruct() { KeyCode = "46" , KeyDisplay = "NUM ."}, 
                new KeysTableStruct() { KeyCode = "13" , KeyDisplay = "NUM ENTER"}, 
                new KeysTableStruct() { KeyCode = "107" , KeyDisplay = "+"}, 
                new KeysTableStruct() { KeyCode = "44" , KeyDisplay = "PRTSC"}, 
                new KeysTableStruct() { KeyCode = "45" , KeyDisplay = "INS"}, 
                new KeysTableStruct() { KeyCode = "46" , KeyDisplay = "DEL"}, 
                new KeysTableStruct() { KeyCode = "36" , KeyDisplay = "HOME"}, 
                new KeysTableStruct() { KeyCode = "35" , KeyDisplay = "END"}, 
                new KeysTableStruct() { KeyCode = "33" , KeyDisplay = "PGUP"}, 
                new KeysTableStruct() { KeyCode = "34" , KeyDisplay = "PGDN"}, 
                new KeysTableStruct() { KeyCode = "27" , KeyDisplay = "ESC"}, 
                new KeysTableStruct() { KeyCode = "112" , KeyDisplay = "F1"}, 
                new KeysTableStruct() { KeyCode = "113" , KeyDisplay = "F2"}, 
                new KeysTableStruct() { KeyCode = "114" , KeyDisplay = "F3"}, 
                new KeysTableStruct() { KeyCode = "115" , KeyDisplay = "F4"}, 
                new KeysTableStruct() { KeyCode = "116" , KeyDisplay = "F5"}, 
                new KeysTableStruct() { KeyCode = "117" , KeyDisplay = "F6"}, 
                new KeysTableStruct() { KeyCode = "118" , KeyDisplay = "F7"}, 
                new KeysTableStruct() { KeyCode = "119" , KeyDisplay = "F8"}, 
                new KeysTableStruct() { KeyCode = "120" , KeyDisplay = "F9"}, 
                new KeysTableStruct() { KeyCode = "121" , KeyDisplay = "F10"}, 
                new KeysTableStruct() { KeyCode = "122" , KeyDisplay = "F11"}, 
                new KeysTableStruct() { KeyCode = "123" , KeyDisplay = "F12"}, 
                #endregion
            };
        }
        /// <summary>
        /// Nested inside HookKeysTable, so callers name values as HookKeysTable.KeyLanguage.usa.
        /// Only usa selects a populated table in the constructor.
        /// </summary>
        public enum KeyLanguage
        {
            usa,
            uk,
            pa,
            jp
        }
    }
}
