/*
 * Adds increment and decrement switch functions that move the base class's selected path to the
 * next or previous usable entry of a named layer. The layer is looked up by name through the
 * ActivatorLoader singleton, and its change event recomputes currentIndex, the position that the
 * layer reports for the current regularity and regular pair. Both functions are marked valid only
 * while the Automatic control last reported a valid prepare state and that position is not
 * negative. A step scans outward from that position for the first readable entry that is not Blank
 * and sends it through the base class's idMap control.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    public class PluginLoader : FunctionSerializer
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("SelectedPathGroupAssigner", true);
        private static readonly NetworkFunctionId masterSelectedPathFunction = new NetworkFunctionId("MasterSelectedPath", AssignerRegularity.Switch, 0, 0, AssignerFunctionLocation.Master);
        private string currentLayerName;
        private FileEventArgs layer;
        private readonly EventTriggerSwitchAssignerFunction incrementFunction;
        private readonly EventTriggerSwitchAssignerFunction decrementFunction;
        /// <summary>
        /// Whether the last PrepareChanged reported InputValidity.valid; starts false, so both
        /// functions begin invalid.
        /// </summary>
        private bool prepared;
        /// <summary>
        /// Position of the current pair in the layer; -1 when there is no layer or no position,
        /// which makes both functions invalid.
        /// </summary>
        private int currentIndex = -1;

        /// <summary>
        /// Returns the current layer object, which is null when the layer name was unknown.
        /// </summary>
        public FileEventArgs FormatIcon
        {
            get
            {
                return this.layer;
            }
        }

        /// <summary>
        /// The base constructor runs first and already subscribes the IncreasePane and
        /// DisconnectBookmark overrides, so UpdateInputValidity checks for null functions created
        /// only below. Each function is named from groupName, so every group gets its own Inc and
        /// Dec pair.
        /// </summary>
        public PluginLoader(string groupName, AssignerRegularity regularity, int regular, string functionGroupName, string layerName, NetworkFunctionId networkFunction, FunctionGroupId defaultFunctionGroup = null, int? fixedRegular = null) : base(groupName, regularity, regular, functionGroupName, networkFunction, defaultFunctionGroup, fixedRegular)
        {
            string id = groupName + ".IncrementSelectedPath";
            AssignerRegularity assignerRegularity = AssignerRegularity.Switch;
            int location = 0;
            int controlType = 0;
            string[] properties = new string[]
			{
				"Inc"
			};
            Action primaryDefaultAction = new Action(this.Increment);
            this.incrementFunction = new LedEventTriggerSwitchAssignerFunction(id, assignerRegularity, location, controlType, properties, primaryDefaultAction, LedStatus.On, LedStatus.Off);
            string id2 = groupName + ".DecrementSelectedPath";
            AssignerRegularity assignerRegularity2 = AssignerRegularity.Switch;
            int location2 = 0;
            int controlType2 = 0;
            string[] properties2 = new string[]
			{
				"Dec"
			};
            Action assignControlTimeout = new Action(this.Decrement);
            this.decrementFunction = new LedEventTriggerSwitchAssignerFunction(id2, assignerRegularity2, location2, controlType2, properties2, assignControlTimeout, LedStatus.On, LedStatus.Off);
            // The layer must be set before the index can be computed, and the index before
            // validity.
            this.SetLayer(layerName);
            this.UpdateCurrentIndex();
            this.UpdateInputValidity();
        }

        private void SetLayer(string layerName)
        {
            // Re-setting the same name does nothing, which avoids subscribing twice to the same
            // layer.
            if (this.currentLayerName == layerName)
            {
                return;
            }
            // Unsubscribes from the old layer before the lookup, so a failed lookup leaves no
            // stale handler behind.
            if (this.layer != null)
            {
                this.layer.previousUserData -= new DatabaseContext(this.OnLayerChanged);
            }
            this.layer = Singleton<ActivatorLoader>.Instance.FreeEmulator(layerName);
            if (this.layer != null)
            {
                this.currentLayerName = layerName;
                this.layer.previousUserData += new DatabaseContext(this.OnLayerChanged);
                return;
            }
            // An unknown name clears the layer state and is traced; Step and UpdateCurrentIndex
            // then do nothing useful, and the functions stay invalid.
            this.currentLayerName = null;
            PluginLoader.trace.TraceEvent(TraceEventType.Error, 0, "SelectedPathGroupAssigner: Unknown layer {0}", new object[]
			{
				layerName
			});
        }

        /// <summary>
        /// Both arguments are ignored; any layer change just recomputes the index and validity.
        /// </summary>
        private void OnLayerChanged(int first, int second)
        {
            this.UpdateCurrentIndex();
            this.UpdateInputValidity();
        }

        protected override void IncreasePane(object sender, PrepareEventArgs e)
        {
            base.IncreasePane(sender, e);
            this.prepared = (e.InputValid == InputValidity.valid);
            this.UpdateInputValidity();
        }

        /// <summary>
        /// The base call queues the assignment first; the index is then recomputed from the new
        /// pair.
        /// </summary>
        protected override void DisconnectBookmark()
        {
            base.DisconnectBookmark();
            this.UpdateCurrentIndex();
            this.UpdateInputValidity();
        }

        private void UpdateCurrentIndex()
        {
            if (this.layer != null)
            {
                // Asks the layer for the position of the current (regular, regularity) pair.
                this.currentIndex = this.layer.ShowDockingPane(0, base.activeCancel, base.firstOptions);
                return;
            }
            this.currentIndex = -1;
        }

        private void UpdateInputValidity()
        {
            if (this.incrementFunction != null && this.decrementFunction != null)
            {
                // Valid needs both conditions; for example, prepared true with currentIndex -1
                // gives invalid. Both functions always receive the same value.
                InputValidity inputValid = (!this.prepared || this.currentIndex < 0) ? InputValidity.invalid : InputValidity.valid;
                this.incrementFunction.SetInputValidity(inputValid, true);
                this.decrementFunction.SetInputValidity(inputValid, true);
            }
        }

        private void Step(int direction)
        {
            if (this.layer != null && direction != 0)
            {
                // The layer's entry count, used as the exclusive upper bound of the scan.
                int num = this.layer.ExtractPartition();
                int num2 = this.currentIndex + direction;
                // Example: currentIndex 2, count 5, direction +1 tries 3, then 4, and stops at 5
                // without a change if neither is usable. From currentIndex -1, an increment starts
                // at 0, while a decrement starts at -2 and does nothing.
                while (num2 >= 0 && num2 < num)
                {
                    AssignerRegularity regularity;
                    int regular;
                    bool flag = this.layer.HideMemory(num2, out regular, out regularity);
                    // Entries that cannot be read or are Blank are skipped; only the first usable
                    // one is selected.
                    if (flag && regularity != AssignerRegularity.Blank)
                    {
                        this.SelectPath(regularity, regular);
                        break;
                    }
                    if (direction > 0)
                    {
                        num2++;
                    }
                    else
                    {
                        num2--;
                    }
                }
            }
        }

        /// <summary>
        /// currentIndex is not changed here; it is recomputed only in UpdateCurrentIndex, on layer
        /// changes and after DisconnectBookmark.
        /// </summary>
        private void SelectPath(AssignerRegularity regularity, int regular)
        {
            this.idMap.Send(new RegularityRegularValueEventArgs(regularity, regular));
        }

        /// <summary>
        /// Bound as the default action of the Inc function in the constructor; Decrement is bound
        /// to Dec.
        /// </summary>
        private void Increment()
        {
            this.Step(1);
        }

        private void Decrement()
        {
            this.Step(-1);
        }
    }
}
