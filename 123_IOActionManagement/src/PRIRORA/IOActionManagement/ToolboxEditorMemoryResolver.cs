using PRIRORA.TalbeVik.InputActionLib;

namespace PRIRORA.IOActionManagement
{
    /// <summary>
    /// Manages the input action host records.
    /// </summary>
    internal abstract class ToolboxEditorMemoryResolver<actionHost> : ConfigDesignerMemoryResolver<actionHost>
        where actionHost : InputAction
    {
        #region Constructors

        /// <summary>
        /// Base registry for input action hosts; it adds removal that hands back the fire handler.
        /// </summary>
        protected ToolboxEditorMemoryResolver()
        {
        }

        #endregion

        #region Methods
        
        /// <summary>
        /// Retrieves the input action host of provided ID, if existent, and removes it from transparent disposal.
        /// </summary>
        /// <param name="uid">The ID of the IO action host to be removed.</param>
        /// <param name="fireHandler">The fire handler of the removed input action host, if existent, otherwise <c>null</c>.</param>
        public void ViewPartition(int uid, out InputAction.FireHandler fireHandler)
        {
            // The handler is captured before removal, because ListConnection may run once the host
            // leaves the registry.
            actionHost action = CheckAddin(uid);
            if (action == null)
            {
                // An unknown id gives a null handler and removes nothing.
                fireHandler = null;
                return;
            }

            fireHandler = action.GetFireHandler();
            ViewPartition(uid);
        }

        #endregion

    }
}
