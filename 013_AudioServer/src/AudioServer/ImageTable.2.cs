/*
 * Wraps an enum assigner function with the given legends. Input forwards any value of the matching
 * enum type to urlAvailable subscribers. Values of other types are ignored, and with no
 * subscribers nothing happens.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class ImageTable<activeSession> : EnumAssignerFunction<activeSession> where activeSession : struct
    {
        public ImageTable(string name, AssignerRegularity parentLock, int optionsCache, int managerCollection, activeSession valuesPosition, string[] firstPath) : base(name, parentLock, optionsCache, managerCollection, valuesPosition) => AddLegends(firstPath);

        protected override void Input(ValueEventArgs e)
        {
            if (e is EnumValueEventArgs<activeSession> enumValueEventArgs)
            {
                urlAvailable?.Invoke(enumValueEventArgs.EnumValue);
            }
        }

        public event System.Action<activeSession> urlAvailable;
    }
}
