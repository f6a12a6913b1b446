/*
 * Mirrors an input's displayed value as a plain int and writes integer changes back to
 * OutputValue, in the type OutputValue already holds. HandleDisplay feeds ValueAsInt from integer
 * or enum display events, and the ValueAsInt setter converts the value back.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.DisplayUtils;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.LiveTabletBridge.MVVM.PathProcessing.Effects
{
    public class TabletInputViewModel : PRIRORA.ViewModel.InputViewModel
    {
        private int m_valueAsInt;
        public int ValueAsInt
        {
            get { return m_valueAsInt; }
            set
            {
                // Equal values return early, so redisplaying the same value neither notifies nor
                // rewrites OutputValue.
                if (m_valueAsInt != value)
                {
                    m_valueAsInt = value;
                    OnPropertyChanged(nameof(ValueAsInt));
                    
                    // The branch follows the runtime type of the current OutputValue; if it holds
                    // none of these four types, or is null, it is left unchanged.
                    if (OutputValue is int)
                        OutputValue = value;
                    else if (OutputValue is PhaseScopeMeterType)
                        OutputValue = (PhaseScopeMeterType)ValueAsInt;
                    else if (OutputValue is PhaseScopePeakHoldTime)
                        OutputValue = (PhaseScopePeakHoldTime)ValueAsInt;
                    else if (OutputValue is PhaseScopeLeqIntegration)
                        OutputValue = (PhaseScopeLeqIntegration)ValueAsInt;
                }

            }
        }

        protected override void HandleDisplay(ValueEventArgs e)
        {
            // Base handling runs first; event types other than these two leave ValueAsInt as it
            // was.
            base.HandleDisplay(e);

            if (e is IntValueEventArgs)
            {
                int value = (e as IntValueEventArgs).IntValue;
                ValueAsInt = value;
            }
            else if (e is EnumValueEventArgs)
            {
                EnumValueEventArgs args = e as EnumValueEventArgs;
                ValueAsInt = args.EnumValueAsInt;
            }
        }
    }
}
