/*
 * Base for DSP core input slots. AttachAssistant holds the DSP output slot routed into the input,
 * which PathProvider sets and reads, and DisconnectServer clears it.
 */
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;

namespace DspIO
{
    // Inputs to the DSP core.
    public abstract class TextFileOptions : AssemblyInfo
    {
        protected TextFileOptions(int uid)
            : base(uid)
        {
        }

        /// <summary>
        /// The setter is limited to derived types and this assembly, so other code can only read
        /// the route.
        /// </summary>
        public abstract int AttachAssistant { get; protected internal set;  }

        // Clears the routed input slot
        public abstract bool DisconnectServer();

        public override string ToString()
        {
            var beginDelay = string.Format("CoreInput [UID: {0}] ", UnregisterProcess);
            if (Exit == false)
                return beginDelay + "[DISCONNECTED]";
            return beginDelay + string.Format("[conn idx: {0}] [in route: {1}]", ToggleConnection, AttachAssistant);
        }
    }
}
