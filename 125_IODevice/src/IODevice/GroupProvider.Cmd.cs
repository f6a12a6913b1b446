using PRIRORA.CmdInterp;

namespace PRIRORA.IODevice
{
    public static class DeviceCommands
    {
        /// <summary>
        /// Register the device commands.
        /// </summary>
        /// <param name="group">the devices to register commands for.</param>
        /// <param name="_interpreter">the command interpreter to register the commands with.</param>
        public static void RegisterCommands(this TextFileDesigner group, AddinType _interpreter)
        {
            // The instances are not kept; each is expected to register itself with the interpreter
            // in its constructor, as CmdDevice does.
            new MemorySet(group, _interpreter);
            new BuilderInfo(group, _interpreter);
        }
    }
}
