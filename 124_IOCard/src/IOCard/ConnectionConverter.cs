/*
 * Maps a bool option onto a hardware word and back, reading any nonzero word as true and writing
 * true as 0x0001 and false as 0. PaneProvider overrides this mapping to invert it, but equality
 * and text parsing are sealed here.
 */
using PRIRORA.IODevice;

namespace PRIRORA.IOCard
{
    /// <summary>
    /// Base class for bool options, converting between a hardware word and a bool value.
    /// </summary>
    public abstract class ConnectionConverter : SelectionStack<bool>
    {
        protected ConnectionConverter(RegistrySet toolbar)
            : base(toolbar)
        {
        }

        public override bool FreeAssembly(ushort port, out bool netParameter)
        {
            netParameter = (port != 0);
            return true;
        }

        public override bool ClearQueue(bool netParameter, out ushort port)
        {
            port = (netParameter) ? (ushort)0x0001 : (ushort)0;
            return true;
        }

        protected sealed override bool ReducePartition(bool left, bool right)
        {
            return (left == right);
        }

        protected sealed override bool PrintSelection(string value)
        {
            bool result;
            // Parsing ignores case and surrounding white space, so " TRUE " is requested as true;
            // "1" fails to parse and is rejected without calling RequestSet.
            return (bool.TryParse(value, out result) && RequestSet(result));
        }
        
        public sealed override string PrintAspect
        {
            get { return CommandEventArgs.childHandler; }
        }
    }
}
