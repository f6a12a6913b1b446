namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Message codes of the down mixer (the codes of its copy from another version,
    /// src/AudioEngine/EmulatorEventArgs.cs).
    /// </summary>
    public enum DMixControlID
    {
        Init = 8100,
        SetInputConfig = 8104,
        SetInputSumGains = 8106,
        GetInputSumGains = 8107,
        SetOutputSumGains = 8108,
        GetOutputSumGains = 8109
    }
}
