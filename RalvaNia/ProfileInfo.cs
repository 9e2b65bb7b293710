using DataCenter;

using System.Collections.Generic;

namespace RalvaNia
{
    public class ProfileInfo
    {
        /// <summary>
        /// Starts as an empty list, so a new profile has no key assignments rather than null.
        /// </summary>
        public List<KeyInfo> profileData = new List<KeyInfo>();

        /// <summary>
        /// Starts as an empty set of colours; the colour page shows its defaults for it.
        /// </summary>
        public DevicePage.KbColorStruct kbColorData = new DevicePage.KbColorStruct();

        public int ProfileIndex { get; set; }

        public string ProfileName { get; set; }

        public string ProfileIconPath { get; set; }

        public int CurrentDevice { get; set; }

        public bool IsKbEnable { get; set; }

        public bool IsMouseEnable { get; set; }

        public bool IsSelected { get; set; }
    }
}
