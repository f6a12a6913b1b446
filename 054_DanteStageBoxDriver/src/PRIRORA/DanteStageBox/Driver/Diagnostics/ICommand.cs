using PRIRORA.CmdInterp;

namespace PRIRORA.DanteStageBox.Driver.Diagnostics
{
    /// <summary>
    /// A command of the stage box command level (written from its callers: the level imports every
    /// exported command and has each add itself).
    /// </summary>
    public interface ICommand
    {
        /// <summary>Adds this command to the specified <paramref name="level"/>.</summary>
        /// <param name="level">The level to add the command to.</param>
        void AddToLevel(CmdLevel level);
    }
}
