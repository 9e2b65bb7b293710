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

        public int ProfileIndex { get; set; }

        public string ProfileName { get; set; }

        public string ProfileIconPath { get; set; }

        public int CurrentDevice { get; set; }

        public bool IsKbEnable { get; set; }

        public bool IsMouseEnable { get; set; }

        public bool IsSelected { get; set; }
    }
}
