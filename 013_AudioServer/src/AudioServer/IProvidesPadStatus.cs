namespace AudioServer
{
    /// <summary>
    /// The pad state of an input source control section: the pad amount and whether the pad and the
    /// automatic pad are enabled (ProcessDesigner reads it when it sets its gain groups).
    /// </summary>
    internal interface IProvidesPadStatus
    {
        double PadAmount { get; }

        bool IsPadEnabled { get; }

        bool IsAutoPadEnabled { get; }
    }
}
