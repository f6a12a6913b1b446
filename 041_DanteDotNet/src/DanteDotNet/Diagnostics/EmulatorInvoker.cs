using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal abstract class EmulatorInvoker : ICommand
    {
        /// <summary>
        /// Only subclasses may construct it.
        /// </summary>
        protected EmulatorInvoker()
        {
        }

        /// <summary>
        ///     Add the command instance to the level.
        /// </summary>
        /// <param name="level"> The level. </param>
        public void AddToLevel(CmdLevel level)
        {
        }
    }
}
