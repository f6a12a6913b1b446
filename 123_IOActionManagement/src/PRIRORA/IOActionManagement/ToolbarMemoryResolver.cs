/*
 * Abstract action host base whose ProcessesSettings returns false for every input, so it accepts
 * no settings. Its only constructor is private.
 */
namespace PRIRORA.IOActionManagement
{
    internal abstract class ToolbarMemoryResolver<actionHost, index> : ActionHost<actionHost, index>
    {

        #region Constructors

        private ToolbarMemoryResolver()
        {
        }

        #endregion
        #region Methods

        public override bool ProcessesSettings(index actionSettings)
        {
            return false;
        }
        #endregion

    }
}
