namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Message codes of the de-noiser (the codes of its copy from another version,
    /// src/AudioEngine/ProcessStack.cs).
    /// </summary>
    public enum DeNoiserControlID
    {
        Init = 2400,
        GetUsed = 2403,
        SetActive = 2404,
        GetActive = 2405,
        SetInputRoute = 2406,
        GetInputRoute = 2407,
        SetSampleRate = 2408,
        GetSampleRate = 2409,
        SetRange = 2410,
        GetRange = 2411,
        SetThreshold = 2412,
        GetThreshold = 2413,
        SetGain = 2414,
        GetGain = 2415,
        SetLongAtt = 2416,
        GetLongAtt = 2417,
        SetLongRel = 2418,
        GetLongRel = 2419
    }
}
