/*
 * Abstract command base whose AddToLevel is empty, so adding it to a level registers nothing.
 */
using PRIRORA.CmdInterp;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal abstract class AssistantFactory : ICommand
    {
        #region ICommand implementation
        public void AddToLevel(CmdLevel level)
        {
        }
        #endregion
    }
}
