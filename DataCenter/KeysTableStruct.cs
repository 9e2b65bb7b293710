namespace DataCenter
{
    /// <summary>
    /// One row of HookKeysTable: a key code, kept as its decimal text, and the name shown for it.
    /// </summary>
    public struct KeysTableStruct
    {
        public string KeyCode;

        public string KeyDisplay;
    }
}
