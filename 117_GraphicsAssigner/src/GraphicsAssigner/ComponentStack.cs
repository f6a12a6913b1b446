/*
 * Publishes, as an LED alphanumeric bar, an int bitfield with one bit per page of a bus
 * regularity, set when at least one regular on that page has a mapping in the formatted layer. The
 * constructor finds the layer by the name "Formatted" plus the regularity, computes the bitfield
 * once and recomputes it on every handlerDisposed event from the layer. Input from the surface is
 * ignored.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    public class ComponentStack : AssignerFunction
    {

        readonly int pageSize;
        readonly TeltanexEventArgs formattedLayer;
        readonly AssignerRegularity busRegularity;

        public ComponentStack(string name, AssignerRegularity regularity, int regular, int index, AssignerRegularity busRegularity, int pageSize,
            LedColourType ledColour = LedColourType.kLedColourRed)
            : base(name, regularity, regular, index, DisplayAs.kLedsAlphanumericBar, new IntValueEventArgs(0),
                  InputValidity.kInputValidNoOutput, OutputValidity.kAlwaysValid, DisplayUnits.kNone, ledColour, true)
        {
            this.busRegularity = busRegularity;
            this.pageSize = pageSize;
            // A null result leaves the display at the IntValueEventArgs(0) passed to the base
            // constructor, and no later updates are ever sent.
            formattedLayer = Singleton<DeviceServerLayout>.Instance.DeployStore("Formatted" + busRegularity.ToString());
            if (formattedLayer != null)
            {
                UpdatePages();

                formattedLayer.handlerDisposed += new DiskFactoryServerLayout(OnFormattedLayerChanged);
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "Could not find formatted layer for bus regularity {0}.", busRegularity);
            }
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("BusPagesFunction", true);

        private void UpdatePages()
        {
            int pages = 0;

            // The loop runs from regular 0 up to and including the value NumRegulars returns.
            for (int regular = 0; regular <= AssignerRegularityHelper.NumRegulars(busRegularity); regular++)
            {
                int mappedRegular;
                AssignerRegularity mappedRegularity;

                if (formattedLayer.DisconnectEditor(regular, out mappedRegular, out mappedRegularity))
                {
                    // pageSize must be nonzero, because integer division by zero throws. Example:
                    // with pageSize 8, regular 19 gives page 2, which sets bit value 4.
                    int page = regular / pageSize;

                    // An int has bits 0 to 31. C# masks the shift count to five bits, so 1 << 32
                    // would give 1 and mark page 0 by mistake. Page 31 sets the sign bit, so the
                    // bitfield becomes negative.
                    if (page > 31)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0,
                            "UpdatePages unable to represent {0} page {1} in an int bitfield",
                            busRegularity, page);
                    }
                    else
                    {
                        pages |= (1 << page);
                    }
                }
            }

            // The whole bitfield is sent every time, even when it is zero, and replaces the
            // previous value.
            SendToDisplays(new IntValueEventArgs(pages));
        }

        /// <summary>
        /// The arguments are ignored: every change causes a full rescan.
        /// </summary>
        private void OnFormattedLayerChanged(int first, int second)
        {
            UpdatePages();
        }

        protected override void Input(ValueEventArgs e)
        { }
    }
}
