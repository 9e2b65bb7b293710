namespace DataCenter
{
    /// <summary>
    /// One step of a recorded key sequence: a key pressed (KeyMake) or released (KeyBreak), the
    /// milliseconds waited since the step before, and the key's caption.
    /// </summary>
    public class MacrokeyContent
    {
        public int KeyCode { get; set; }

        public int KeysGroup { get; set; }

        public int KeyDelay { get; set; }

        public KeyGlobal.MakeBreak KeyMakeBreak { get; set; }

        public string KeyDisplay { get; set; }
    }
}
