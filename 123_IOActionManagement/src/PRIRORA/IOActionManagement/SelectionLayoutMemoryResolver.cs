using System;
using PRIRORA.TalbeVik.InputActionLib;

namespace PRIRORA.IOActionManagement
{
    /// <summary>
    /// Records <see cref="MidiInputAction"/> objects.
    /// </summary>
    internal sealed class SelectionLayoutMemoryResolver : ToolboxEditorMemoryResolver<MidiInputAction>
    {
        /// <summary>
        /// Singleton registry of MIDI input actions; the lazy instance is created on first access
        /// and is thread safe.
        /// </summary>
        private SelectionLayoutMemoryResolver()
        {
        }

        private static readonly Lazy<SelectionLayoutMemoryResolver> instance =
            new Lazy<SelectionLayoutMemoryResolver>(() => new SelectionLayoutMemoryResolver());

        /// <summary>
        /// Gets the singleton instance of this recorder.
        /// </summary>
        public static SelectionLayoutMemoryResolver SaveView
        {
            get { return instance.Value; }
        }
    }
}
