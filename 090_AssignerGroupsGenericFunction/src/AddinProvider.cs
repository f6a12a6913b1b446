/*
 * Runs the DirectoryStream registered for the base class's current toggle value whenever hardware
 * is updated.
 */
using System.Collections.Generic;
using PRIRORA.GenericFunctionLib;

namespace AssignerGroups.GenericFunction 
{
    public class AddinProvider<TKey> : BitmapCollection<TKey>
            where TKey : struct
    {
        private readonly Dictionary<TKey, DirectoryStream> handlers;

        protected override void UpdateHardware()
        {
            DirectoryStream stream;

            // A key with no registered stream is ignored silently.
            if (handlers.TryGetValue(base.ToggleLine.EnumValue, out stream))
                stream.BatchBuildTemplate();
        }
    }
}
