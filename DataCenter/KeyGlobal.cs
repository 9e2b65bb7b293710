namespace DataCenter
{
    public class KeyGlobal
    {
        /// <summary>
        /// The numbers are the Action values of the profile file.
        /// </summary>
        public enum KeyActionType
        {
            NA = 0,
            Macro = 1,
            Program = 2,
            Text = 3,
            Disable = 4
        }

        /// <summary>
        /// The profile file stores these by name, so the names are part of its format.
        /// </summary>
        public enum MakeBreak
        {
            KeyMake,
            KeyBreak
        }

        public enum DeviceType
        {
            Keyboard = 1,
            Mouse = 2,
            GameOperation = 3
        }

        public enum TabType
        {
            Macro,
            Static,
            Kbcolor
        }

        public enum KbColorPart
        {
            all,
            KB,
            Left,
            Mid,
            Right,
            Tp,
            LightBar
        }
    }
}
