using System.Collections.Generic;
using System.Windows.Media;

namespace DevicePage
{
    /// <summary>
    /// A profile's keyboard colours: colour groups of which one is active, and for each group one
    /// colour per part. Entry j of every list belongs to group j. The lists start empty; a profile
    /// saved without colours keeps them empty and the colour page shows its defaults.
    /// </summary>
    public class KbColorStruct
    {
        public int ActiveGroup { get; set; }

        public int Brightness { get; set; }

        /// <summary>
        /// 0 static, 1 breathing, 2 wave, 3 cycle.
        /// </summary>
        public int Mode { get; set; }

        public List<Color> Group_KbAll = new List<Color>();
        public List<Color> Group_Left = new List<Color>();
        public List<Color> Group_Mid = new List<Color>();
        public List<Color> Group_Right = new List<Color>();
        public List<Color> Group_Tp = new List<Color>();
        public List<Color> Group_LightBar = new List<Color>();
    }
}
