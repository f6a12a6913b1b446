/*
 * Relays backlight colour values to a callback supplied at construction. Display picks out
 * EnumValueEventArgs<BacklightColour> events and passes their value to the delegate, and Prepare
 * does nothing.
 */
using PRIRORA.GenericFunctionLib;
using Options;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using SeverityTraceSource = PRIRORA.Severity.SeverityTraceSource;
using XmlOptionsOption = Options.XmlOptionsServerLayout.OptionsOptionServerLayout;

namespace USBTiles
{
    public class ConnectionScopeServerLayout : AssignerControl
    {
        public delegate void DialogDesignerServerLayout(BacklightColour backlightColour);
        private readonly DialogDesignerServerLayout variableSet;

        /// <summary>
        /// The callback comes first; the other four arguments go unchanged to the AssignerControl
        /// base.
        /// </summary>
        public ConnectionScopeServerLayout(DialogDesignerServerLayout nextPropStore, string syncObjectCache, AssignerRegularity activeManager, int wrapperDisposed, int firstName)
            : base(syncObjectCache, activeManager, wrapperDisposed, firstName)
        {
            variableSet = nextPropStore;
        }

        public override void Prepare(PrepareEventArgs e)
        {
        }

        public override void Display(ValueEventArgs e)
        {
            // Any other event type, and null, give a null cast here, so they are ignored without
            // throwing.
            EnumValueEventArgs<BacklightColour> lvea = e as EnumValueEventArgs<BacklightColour>;
            if (lvea != null)
            {
                variableSet(lvea.EnumValue);
            }
        }    
    }
}
