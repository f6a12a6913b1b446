using System;
using PRIRORA.TalbeVik.OutputActionLib;

namespace PRIRORA.IOActionManagement
{
    /// <summary>
    /// Records <see cref="MidiOutputAction"/> objects.
    /// </summary>
    internal class CommandEditorMemoryResolver : VectorServiceMemoryResolver<MidiOutputAction>
    {
        /// <summary>
        /// Singleton registry of MIDI output actions; the lazy instance is created on first access.
        /// </summary>
        private CommandEditorMemoryResolver()
        {
        }

        private static readonly Lazy<CommandEditorMemoryResolver> instance =
            new Lazy<CommandEditorMemoryResolver>(() => new CommandEditorMemoryResolver());

        /// <summary>
        /// Gets the singleton instance of this recorder.
        /// </summary>
        public static CommandEditorMemoryResolver SaveView
        {
            get { return instance.Value; }
        }
    }
}
