/*
 * Passes both prepare and display events straight to a DialogSettingsServerLayout. That object is
 * built from the given LineLoaderServerLayout and a window setting that defaults to
 * WindowSettingsServerLayout.nextPropStore.
 */
namespace USBTiles
{
    #region library
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    #endregion

    public class SelectionSetServerLayout : AssignerControl
    {
        #region constructors
        public SelectionSetServerLayout(string nextPropStore, PRIRORA.NetworkTypes.AssignerRegularity syncObjectCache, int activeManager, int wrapperDisposed, LineLoaderServerLayout firstName, DialogSettingsServerLayout.WindowSettingsServerLayout filterInitialized = DialogSettingsServerLayout.WindowSettingsServerLayout.nextPropStore)
            : base(nextPropStore, syncObjectCache, activeManager, wrapperDisposed)
        {
            this.generatorPosition = new DialogSettingsServerLayout(firstName, filterInitialized);
        }
        #endregion

        #region overrides
        public override void Prepare(PrepareEventArgs e)
        {
            // Prepare events go through without any filtering.
            this.generatorPosition.EditStream(e);
        }

        public override void Display(ValueEventArgs e)
        {
            // No type or null check is made, so every event, including null, goes to
            // AttachToolbox.
            this.generatorPosition.AttachToolbox(e);
        }
        #endregion

        #region data
        private readonly DialogSettingsServerLayout generatorPosition;
        #endregion
    }
}
