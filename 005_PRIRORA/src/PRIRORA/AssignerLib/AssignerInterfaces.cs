using PRIRORA.NetworkTypes;

#pragma warning disable CS1591 // missing XML comments

namespace PRIRORA.AssignerLib
{
    public delegate void AssignerVariableValueChanged<T>(string name, T value);

    /// <summary>
    /// Lookup and bookkeeping that the assigner exposes internally.
    /// </summary>
    public interface IAssignerInternals
    {
        AssignableFunction FindFunctionLocally(FunctionId functionId);
        /// <summary>
        /// The function is found by name plus regularity, regular and index, the same parts a
        /// FunctionId carries here.
        /// </summary>
        AssignableFunction FindFunctionLocally(string functionName, AssignerRegularity functionRegularity, int functionRegular, int functionIndex);
        int GetControlDictionarySize();
        int GetFunctionDictionarySize();
        /// <summary>
        /// Sets the assigner latency mode; the values are described by AssignerLatencyMode.
        /// </summary>
        void SetAssignerLatencyMode(AssignerLatencyMode latencyMode);
        AssignerLatencyMode GetAssignerLatencyMode();

        void RegisterFunction(AssignableFunction assignableFunction);
    }

    public interface IUserMessageDisplay
    {
        void DisplayUserMessage(MsgEventArgs m);
    }

    /// <summary>
    /// Describes the available low-latency modes available.
    /// </summary>
    public enum AssignerLatencyMode
    {
        /// <summary>
        /// The default startup latency mode. Also the mode that will be used
        /// if an unknown mode request is made.
        /// </summary>
        Normal = 0,
        /// <summary>
        /// The low-latency path will be used for new control/function
        /// assignments, and for 2 seconds following specific low-latency
        /// requests, i.e. a fader being moved.
        /// </summary>
        SustainedLowWhenThingsChange = 1,
        /// <summary>
        /// The low-latency path will be used at all times by Assigner.
        /// </summary>
        AlwaysSustainedLow = 2
    }

    /// <summary>
    /// The operational state of a <see cref="AssignerFunction"/>.
    /// </summary>
    public enum FunctionEnableState
    {
        /// <summary>
        /// Function is disabled. I.e. it will not communicate with actual
        /// hardware, even if it has a control assignment.
        /// </summary>
        Disabled = 0,
        /// <summary>
        /// Function is enabled, and can therefore communicate with real
        /// hardware (depending on whether it has control assignments).
        /// </summary>
        Enabled = 1
    }

    /// <summary>
    /// Handles requests for the low-latency path. LowLatency takes the name of the requester.
    /// </summary>
    public interface IAssignerLatencyManager
    {
        void LowLatency(string requester);
        /// <summary>
        /// The preamble is a text passed in by the caller.
        /// </summary>
        void Show(string preamble);
        void SetAssignerLatencyMode(AssignerLatencyMode latencyMode);
        AssignerLatencyMode GetAssignerLatencyMode();
    }
}
