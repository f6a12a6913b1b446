namespace PRIRORA.DanteDotNet.Diagnostics
{
    using PRIRORA.CmdInterp;

    /// <summary>
    /// Base for commands; AddToLevel registers nothing here, so a subclass that does not add its
    /// own registration contributes no commands.
    /// </summary>
    internal abstract class ViewFactory
        : ICommand
    {
        protected ViewFactory()
            : base()
        {
        }

        /// <summary>
        /// Registers commands to the specified level.
        /// </summary>
        /// <param name="level"></param>
        public void AddToLevel(CmdLevel level)
        {
        }
    }
}
