/*
 * Carries the DataChange kind that PresetProjectMementoCache raises with ProjectDataChanged after
 * a clear or a load.
 */
using System;

namespace PRIRORA.AudioServer.Presets
{
    public class ProjectDataChangeEventArgs : EventArgs
    {
        public ProjectDataChangeEventArgs(DataChange change)
        {
            Change = change;
        }

        public DataChange Change { get; }
    }
}
