/*
 * Shows text values on the tile's display. Display renders each TextValueEventArgs centred into a
 * ProcessConverterServerLayout built from the display's FreeLine and ReplaceDisk, then passes the
 * result on as an ActivatorListServerLayout. Other events go straight to the base Display.
 */
namespace USBTiles
{
    #region library
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using System.Drawing;
    #endregion

    public class OptionsStackServerLayout : MemoryContextServerLayout
    {
        #region constructors
        public OptionsStackServerLayout(string nextPropStore, PRIRORA.NetworkTypes.AssignerRegularity syncObjectCache, int activeManager, int wrapperDisposed, DomainManagerServerLayout firstName)
            : base(nextPropStore, syncObjectCache, activeManager, wrapperDisposed, firstName)
        {
            // Per instance, so each tile draws on the display it was constructed with.
            this.controlTeltanex = firstName;
        }
        #endregion
        #region overrides
        public override void Display(ValueEventArgs e)
        {
            TextValueEventArgs ptvea = e as TextValueEventArgs;
            if (ptvea == null)
            {
                base.Display(e);
                return;
            }

            ProcessConverterServerLayout plocDataListOut = new ProcessConverterServerLayout(controlTeltanex.FreeLine, controlTeltanex.ReplaceDisk);

            // Drawing starts at 0,0 using the converter's own outputLength and handlerDisposed.
            // The single string is passed with the last-candidate flag set. The value SaveMenu
            // returns is not checked, so the converter is passed on either way.
            plocDataListOut.SaveMenu(ptvea.TxtValue, 0, 0, plocDataListOut.outputLength, plocDataListOut.handlerDisposed, ProjectTableServerLayout.ControlOptionsServerLayout.activeManager, true, StringAlignment.Center, StringAlignment.Center, true, false, false);

            base.Display(new ActivatorListServerLayout(plocDataListOut));
        }
        #endregion
        #region data
        DomainManagerServerLayout controlTeltanex;
        #endregion
    }
}
