using System.Diagnostics;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib.Adaptors
{
    public class TwoToOneSwitch : TwoToOneSwitchBase
    {
        public TwoToOneSwitch(NetworkFunctionId offOriginalFunctionId,
            NetworkFunctionId onOriginalFunctionId,
            FunctionId combinedFunctionId,
            NetworkFunctionId changeoverFunctionId,
            string[] combinedFunctionLegends = null,
            FunctionType? pullLegendsFrom = null,
            FunctionType? pullColourFrom = null,
            FunctionType? lockInputTo = null) : 
                base( offOriginalFunctionId,
                      onOriginalFunctionId, 
                      combinedFunctionId, 
                      combinedFunctionLegends, 
                      pullLegendsFrom, 
                      pullColourFrom, 
                      lockInputTo)
        {
        
            // We now need to create an assigner control
            // to tell us when the active output changes

            var acs = new ChangeoverControl(combinedFunctionId.Name + ".TwoToOneSwitch.ChangeoverControl",
                combinedFunctionId.Regularity, 
                combinedFunctionId.Regular, 
                combinedFunctionId.Index, 
                this);
        
            // Assigned at the changeover function's own location, so the combined control follows
            // that function's indicator light.
            Assigner.TheAssigner.AssignById(acs, changeoverFunctionId, changeoverFunctionId.Location);
        }
    
        private void OnChangeover(bool active)
        {
            SetActiveFunction(active);
        }

        /// <summary>
        /// This is the control which reads input and triggers changeover
        /// </summary>
        private class ChangeoverControl : AssignerControl
        {
            private readonly TwoToOneSwitch m_owner;
            /// <summary>
            /// Null until the first Prepare; Display treats null as an invalid output.
            /// </summary>
            private PrepareEventArgs m_prepareArgs;
        
            public ChangeoverControl(string name, 
                AssignerRegularity regularity, 
                int regular, 
                int index, 
                TwoToOneSwitch activeOutput) 
                    : base(name, regularity, regular, index)
            {
                m_owner = activeOutput;
            }
        
            public override void Display(ValueEventArgs e)
            {
                // Our responsibility is to advise the activeOutput of a changeover
                // So send an appropriate eventargs. In this case, a LED args since we're
                // coming in off his rear LED assignment
                if (m_prepareArgs != null && m_prepareArgs.OutputValid == OutputValidity.Yes)
                {
                    var ven = e as LedValueEventArgs;
                    // Wrongly typed args are logged and ignored, leaving the active function
                    // unchanged rather than forcing the default.
                    if (ven == null) 
                    {
                        s_trace.TraceEvent(TraceEventType.Error, 0, "TwoToOneSwitchChangeoverControl Display() called but ValueEventArgs ({0}) isn't correct type ({1})", e.GetType(), typeof(LedValueEventArgs));
                        return;
                    }
                
                    // The LED being on selects the "off" original function, so a lit changeover
                    // indicator gives false here; invert this only together with the base mapping.
                    m_owner.OnChangeover(ven.LedStatus != LedStatus.On);
                }
                else
                {
                    // With no Prepare yet, or an output that is not valid, this falls back to the
                    // default by passing false, even if the LED args are well formed.
                    m_owner.OnChangeover(false);
                }
            }
        
            public override void Prepare(PrepareEventArgs e)
            {
                // A wrong DisplayAs is only logged; the args are still stored, so Display still
                // gates on OutputValid alone.
                if (e.DisplayAs != DisplayAs.Led) 
                {
                    // If the Prepare args are not in the form of a LED 
                    // then something is wrong
                
                    s_trace.TraceEvent(TraceEventType.Error, 0, "TwoToOneSwitchChangeoverControl received Prepare with DisplayAs {0}", e.DisplayAs);
                }
            
                // Store the prepare arg for later checking
                m_prepareArgs = e;
            }
        }
    }
}
