using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib.Adaptors
    {
    public partial class DoublePressRejectSwitch
        {
        private partial class RejectSwitchFunction
            {
            /// <summary>
            /// The adaptor's switch function at the given id: it shows as a switch in the given base colour
            /// with the given legends, and drops a Press that comes within the threshold (ms) of the previous one.
            /// </summary>
            public RejectSwitchFunction(FunctionId functionId, DoublePressRejectSwitch adaptor, ulong secondPressRejectThresholdMs, ValueEventArgs initialValue, LedColourType baseColour, string[] legends)
                : base(functionId, DisplayAs.DisplayAsSwitch, initialValue, baseColour: baseColour)
                {
                this.adaptor = adaptor;
                secondPressRejectThreshold = secondPressRejectThresholdMs;
                AddLegends(legends);
                }
            }
        }
    }
