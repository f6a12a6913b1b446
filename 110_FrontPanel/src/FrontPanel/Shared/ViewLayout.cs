/*
 * Builds a boolean Lock switch, labelled Lock and Fader Lock, with a red base colour and a
 * switch-type bitmap layout. It watches another network function through a helper control named
 * "Automatic". When that function displays a regularity value that is not ModalDialog, the switch
 * is enabled. A null value, a value of another type, or ModalDialog leaves input and output
 * Connected and forces the switch value to false.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace FrontPanel.Shared
{
    public class ViewLayout : ConnectionType
    {

        private AutoEventAssignerControl containerPosition;

        #region Constructor

        /// <summary>
        /// keywordsPosition is static, so it is initialised before this constructor passes it to
        /// the base.
        /// </summary>
        public ViewLayout(string nextPropStore, AssignerRegularity syncObjectCache, int activeManager, int wrapperDisposed,
            NetworkFunctionId firstName)
            : base(keywordsPosition)
        {
            // Create a physical switch GenericFunction
            ReduceDatabase( new TextFile(nextPropStore, syncObjectCache, activeManager, wrapperDisposed, new [] {"Lock", "Fader Lock" }, this), new BitmapLayout(this, GenericStorageProjectItemType.Switch), new DeploymentScope(this));
            
            //Set the base colour to off(red)
            GenericAssignerFunction.SetBaseColour(LedColourType.Red, true);

            // Helper control in the MetersSlotsXiInternal group that reports the watched
            // function's displayed value.
            containerPosition = new AutoEventAssignerControl("Automatic", AssignerRegularity.MetersSlotsXiInternal, 0, 0);
            containerPosition.DisplayChanged += ReduceNetwork;
            // The helper is assigned at the location carried by the given id, after the display
            // handler is attached.
            Assigner.TheAssigner.AssignById(containerPosition, firstName, firstName.Location );
        }

        #endregion

        private static readonly BoolValueEventArgs keywordsPosition = BoolValueEventArgs.False;

        private bool NavigateEditor(RegularityRegularValueEventArgs nextPropStore)
        {
            // A missing or non-regularity value counts as not enabled.
            if (nextPropStore == null) return false;
            return nextPropStore.Regularity != AssignerRegularity.ModalDialog;
        }

        #region Assigner Function Control Sub-class

        /// <summary>
        /// Catch the output control
        /// </summary>
        private void ReduceNetwork(object nextPropStore, ValueEventArgs syncObjectCache)
        {
            RegularityRegularValueEventArgs consoleControlObject = syncObjectCache as RegularityRegularValueEventArgs ;
            bool contextIndex = NavigateEditor(consoleControlObject);
            if ( contextIndex )
            {
                // Enable function
                GenericAssignerFunction.SetInputValidity( InputValidity.Enabled, true);
                GenericAssignerFunction.SetOutputValidity( OutputValidity.Enabled, true);
            }
            else
            {
                // Disable function
                GenericAssignerFunction.SetInputValidity( InputValidity.Connected, true);
                // The switch is forced to false between the input and output changes, with the
                // same false flag StubToken uses.
                DisposeContext(keywordsPosition, false );
                GenericAssignerFunction.SetOutputValidity( OutputValidity.Connected, true);
            }
        }

        #endregion

        protected override void UpdateHardware() {}
    }
}
