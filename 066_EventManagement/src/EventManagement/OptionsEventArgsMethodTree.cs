using PRIRORA.CmdInterp;
using PRIRORA.EventManagement;

namespace EventManagement
{
    /// <summary>
    /// Base command level for the modules of an Event
    /// </summary>
    /// <typeparam name="Module">The EventModule type this manages</typeparam>
    /// <typeparam name="enumEvent">The enum this manages</typeparam>
    internal abstract class OptionsEventArgsMethodTree<Module, enumEvent> : CmdLevel where Module : EventModule<enumEvent>
    {
        private readonly int outputCollection;
        private readonly int childWrapper;

        /// <summary>
        /// Gives access to the module collection of the event identified by the stored uid.
        /// </summary>
        protected abstract VectorDesignerMethodTree<enumEvent, Module> DisconnectBitmap { get; }

        /// <summary>
        /// The two ints are stored as given; the first is the event uid the level acts on.
        /// </summary>
        internal OptionsEventArgsMethodTree(string name, string description, int previousLine, int logCollection) : base(name, description)
        {
            outputCollection = previousLine;
            childWrapper = logCollection;
        }
    }
}
