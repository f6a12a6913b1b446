/*
 * Relays brightness values to a callback supplied at construction. Display passes the RealValue of
 * each RealValueEventArgs it receives, and Prepare does nothing.
 */
using PRIRORA.GenericFunctionLib;
using Options;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using SeverityTraceSource = PRIRORA.Severity.SeverityTraceSource;
using XmlOptionsOption = Options.XmlOptionsServerLayout.OptionsOptionServerLayout;

namespace USBTiles
{
    public class DockingPaneTokenServerLayout : AssignerControl
    {
        public delegate void ImageSerializerServerLayout(double brightness);
        private readonly ImageSerializerServerLayout variableSet;

        /// <summary>
        /// The callback is taken first; the other four arguments go unchanged to the
        /// AssignerControl base.
        /// </summary>
        public DockingPaneTokenServerLayout(ImageSerializerServerLayout nextPropStore, string syncObjectCache, AssignerRegularity activeManager, int wrapperDisposed, int firstName)
            : base(syncObjectCache, activeManager, wrapperDisposed, firstName)
        {
            variableSet = nextPropStore;
        }

        public override void Prepare(PrepareEventArgs e)
        {
        }

        public override void Display(ValueEventArgs e)
        {
            // Events of any other type, and null, fail the cast and are ignored without error.
            RealValueEventArgs lvea = e as RealValueEventArgs;
            if (lvea != null)
            {
                variableSet(lvea.RealValue);
            }
        }    
    }
}
