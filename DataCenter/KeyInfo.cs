using System.Collections.Generic;

namespace DataCenter
{
    /// <summary>
    /// The assignment of one key of one device. ActionType decides which of the other members
    /// count: MacroKey for a macro, AppPath and AppEventId for an application, StartKey, SendKey
    /// and TextContent for a text.
    /// </summary>
    public class KeyInfo
    {
        /// <summary>
        /// The three step lists start empty, so a new key has no steps rather than null.
        /// </summary>
        public List<MacrokeyContent> MacroKey = new List<MacrokeyContent>();

        public List<MacrokeyContent> StartKey = new List<MacrokeyContent>();

        public List<MacrokeyContent> SendKey = new List<MacrokeyContent>();

        public KeyGlobal.DeviceType Device { get; set; }

        public KeyGlobal.KeyActionType ActionType { get; set; }

        public int KeyCode { get; set; }

        public string KeyName { get; set; }

        public string KeyDisplay { get; set; }

        public bool IsKeypressDelay { get; set; }

        public string Tip { get; set; }

        public string AppPath { get; set; }

        public int AppEventId { get; set; }

        public string TextContent { get; set; }
    }
}
