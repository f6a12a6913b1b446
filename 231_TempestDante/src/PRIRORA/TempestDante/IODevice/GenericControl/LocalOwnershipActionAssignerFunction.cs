/*
 * Shows an OwnershipState on output-only assigner displays, acting either as a grouping master or
 * as a slave. A slave mirrors the value of one LocalOwnershipStateParameterController, subscribing
 * to its value and output-enabled events, and makes its output validity follow the controller's
 * OutputEnabled. Whenever a slave's shown state or validity changes, it pushes an update to its
 * masters. A master recomputes and displays the combined state of its valid slaves. Regularity
 * must be master or slave, or construction fails.
 */
using System.Linq;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.AssignerLib;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.GenericControl.Grouping;
using PRIRORA.NetworkTypes;

namespace PRIRORA.TempestDante.IODevice.GenericControl
{
    public class LocalOwnershipActionAssignerFunction : OutputOnlyAssignerFunction, IMasterSlaveGroupingComponent
    {
        /// <summary>
        /// Three forms of the legend, from short to full.
        /// </summary>
        private static readonly string[] Legends = new[] { "LOwA", "Local Own Act", "Local Ownership Action" };

        /// <summary>
        /// The state a slave last showed, or a master last combined; masters read it from valid
        /// slaves only.
        /// </summary>
        private OwnershipState lastDisplayedState;

        /// <summary>
        /// Storage for the explicitly implemented interface property, so it is reachable only
        /// through IMasterSlaveGroupingComponent.
        /// </summary>
        private IProvidesMasterSlaveGrouping masterSlaveGroupingProvider;
        
        /// <summary>
        /// The controller argument is used only by a slave; a master ignores it.
        /// </summary>
        public LocalOwnershipActionAssignerFunction(FunctionId functionId, LocalOwnershipStateParameterController localOwnershipStateParameterController) : base(functionId, DisplayAs.DisplayAsEnum, null)
        {
            ReplaceLegends(Legends);
            if (IsGroupingMaster)
            {
                InitialiseAsMaster();
            }
            else
            {
                if (IsGroupingSlave)
                {
                    AttachToController(localOwnershipStateParameterController);
                }
                else
                {
                    // Any regularity that is neither master nor slave is rejected.
                    throw new System.ArgumentException("FunctionId"); 
                }
            }
        }

        public sealed override bool SetOutputValidity(OutputValidity validity, bool prepareAgain = true)
        {
            // Validity is read before the base call so a real change can be detected.
            var s = IsOutputValid;
            // When the base reports false, nothing further happens and the masters are not told.
            if (!base.SetOutputValidity(validity, prepareAgain))
            {
                return false;
            }
            if (IsGroupingSlave)
            {
                var f = IsOutputValid;
                if (!f)
                {
                    // An invalid slave forgets its state, so a stale value is not kept once output
                    // is disabled.
                    LastDisplayedState = OwnershipState.Unknown;
                }
                // Masters are told only on a real change of validity, for example valid to
                // invalid, not on a repeated call with the same validity.
                if (f != s)
                {
                    UpdateMasters();
                }
            }
            return true;
        }

        private OwnershipState LastDisplayedState { get => lastDisplayedState; set => lastDisplayedState = value; }

        IProvidesMasterSlaveGrouping IMasterSlaveGroupingComponent.MasterSlaveGroupingProvider { get => masterSlaveGroupingProvider; set => masterSlaveGroupingProvider = value; }

        private AssignerRegularity Regularity
        {
            get
            {
                return Id.Regularity; 
            }
        }

        private bool IsOutputValid
        {
            get
            {
                return OutputValid == OutputValidity.OutputValid;
            }
        }

        private bool IsGroupingMaster
        {
            get
            {
                return Regularity.IsMasterRegularity();
            }
        }

        private void InitialiseAsMaster()
        {
            // A master is always valid, so it shows the combined state even before any slave
            // reports.
            SetOutputValidity(OutputValidity.OutputValid);
        }

        private OwnershipState[] ValidSlaveStates
        {
            get
            {
                // Invalid slaves are excluded entirely, so a disabled slave cannot pull the result
                // towards Unknown.
                return this.GetSlaves<LocalOwnershipActionAssignerFunction>().Where(s => s.IsOutputValid).Select(s => s.LastDisplayedState).ToArray();
            }
        }

        private void UpdateFromSlaves()
        {
            var s = CombineSlaveStates();
            LastDisplayedState = s;
            SendToDisplays(EnumValueEventArgs<OwnershipState>.GetEnumValueEventArgs(s));
        }

        /// <summary>
        /// For example, [OtherHost, OtherHost] gives OtherHost, [OtherHost, LocalHost] gives
        /// LocalHost, and [OtherHost, Unknown] or an empty array gives Unknown.
        /// </summary>
        private OwnershipState CombineSlaveStates()
        {
            var states = ValidSlaveStates;
            if (states.Length == 0)
            {
                return OwnershipState.Unknown;
            }
            // This test comes before the LocalHost test, though the two cannot both hold on a
            // non-empty array.
            if (states.All(s => s == OwnershipState.OtherHost))
            {
                return OwnershipState.OtherHost;
            }
            if (states.Any(s => s == OwnershipState.LocalHost))
            {
                return OwnershipState.LocalHost;
            }
            return OwnershipState.Unknown;
        }

        private bool IsGroupingSlave
        {
            get
            {
                return Regularity.IsSlaveRegularity();
            }
        }

        /// <summary>
        /// The events are subscribed before the initial state is pushed, so later changes keep the
        /// slave in step. Both SetEnabled and ShowState may notify the masters.
        /// </summary>
        private void AttachToController(LocalOwnershipStateParameterController s)
        {
            s.OutputEnabledChanged += OnOutputEnabledChanged;
            // The cast requires the controller's function to be a
            // LocalOwnershipStateGenericFunction.
            var t = (LocalOwnershipStateGenericFunction) s.GenericFunction;
            t.ValueChanged += OnValueChanged;
            var f = s.OutputEnabled;
            SetEnabled(f);
            ShowState(t.CurrentEnumValue);
        }

        private void ShowState(OwnershipState enumValue)
        {
            LastDisplayedState = enumValue;
            SendToDisplays(EnumValueEventArgs<OwnershipState>.GetEnumValueEventArgs(enumValue));
            // Masters are told on every value change, even while this slave is invalid; they then
            // ignore its state.
            UpdateMasters();
        }

        private void UpdateMasters()
        {
            foreach (LocalOwnershipActionAssignerFunction masterOwnershipActionFunction in this.GetMasters<LocalOwnershipActionAssignerFunction>())
            {
                masterOwnershipActionFunction.UpdateFromSlaves();
            }
        }

        private void SetEnabled(bool enabled)
        {
            SetOutputValidity(enabled ? OutputValidity.OutputValid : OutputValidity.OutputInvalid);
        }

        /// <summary>
        /// The sender must be a LocalOwnershipStateParameterController, or the cast throws.
        /// </summary>
        private void OnOutputEnabledChanged(object s, System.EventArgs t)
        {
            if (IsGroupingSlave)
            {
                var c = (LocalOwnershipStateParameterController) s;
                if (c.OutputEnabled)
                {
                    // The state is reloaded before validity turns on, because turning invalid
                    // reset it to Unknown; otherwise masters notified by SetEnabled would combine
                    // Unknown.
                    LastDisplayedState = ((LocalOwnershipStateGenericFunction) c.GenericFunction).CurrentEnumValue;
                }
                SetEnabled(c.OutputEnabled);
            }
        }

        private void OnValueChanged(object s, System.EventArgs t)
        {
            if (IsGroupingSlave)
            {
                // The sender must be the LocalOwnershipStateGenericFunction this slave subscribed
                // to.
                ShowState(((LocalOwnershipStateGenericFunction)s).CurrentEnumValue);
            }
        }
    }
}
