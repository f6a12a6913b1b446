namespace AudioEngine
{
    /// <summary>
    /// This class handles the parameter definitions and messages needed to support the filters 
    /// like 32-band graphic eqs
    /// </summary>
    public sealed class BuilderSettings : AssistantQueue
    {
        /// <summary>
        /// 32 is the band count. The codes after it are the locations the base uses for input,
        /// output, state and the two coefficient slots.
        /// </summary>
        public BuilderSettings(ContextDictionary childHandler, int sessionPosition)
            : base(childHandler, sessionPosition, 32,
                6896, // in
                1300, // locD
                1303, // out
                1305, // inState
                1304, // locID
                1307, // locKB[0]
                1306, // locKB[1]
                1309, // locKBs[0]
                1308, // locKBs[1]
                "Graphic EQs")
        {
            // Called explicitly so the base's defaults apply before first use.
            ConnectTeltanex();
        }
    }
}
