using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.AssignerLib.FunctionViewer
{
    /// <summary>
    /// A function display/editor control, sends commands as a consequence of operator interaction and displays current function value. It does not (always) 
    /// receive (such) commands however.
    /// </summary>
    public class FunctionViewerControl : AssignerControl
    {
        //This trace source is global to all FunctionViewerControl instances.
        protected static readonly SeverityTraceSource s_trace = new SeverityTraceSource("SettingControl");

        //Assigner management
        private EventHandler m_valueChanged;

        /// <summary>
        /// Written under m_dataLock by Prepare; Display ignores values unless this is Valid.
        /// </summary>
        private OutputValidity m_ioValidity;

        protected ValueEventArgs m_lastValue;

        private readonly ValueEventArgs m_defaultValue;
        protected readonly NetworkFunctionId m_functionId;
        protected readonly object m_dataLock = new object();
        /// <summary>
        /// Creates a function viewer control.
        /// </summary>
        /// <param name="assignerFunctionId">The id of the function to be associated with the control.</param>
        /// <param name="defaultValue">A default value used when no else is available.</param>
        public FunctionViewerControl(NetworkFunctionId assignerFunctionId, ValueEventArgs defaultValue=null)
            : base(assignerFunctionId.Name + "Control", assignerFunctionId.Regularity, assignerFunctionId.Regular, assignerFunctionId.Index)
        {
            m_functionId = assignerFunctionId;
            m_defaultValue = defaultValue;
            // Assignment comes last, so the id and default are already set if the assigner calls
            // back during it.
            Assigner.TheAssigner.AssignById(this, assignerFunctionId, assignerFunctionId.Location);
        }

        /// <summary>
        /// A value changed event.
        /// </summary>
        public event EventHandler ValueChanged
        {
            add
            {
                EventHandler valueChanged;
                EventHandler newValueChanged;
                // The compare-exchange loop retries until no other thread changed the delegate
                // between the read and the swap, so no subscriber is lost.
                do
                { //Just in case we are contending with another thread, read ValueChanged and compare/exchange in loop until we swap in our delegate.
                    valueChanged = m_valueChanged;
                    newValueChanged = (EventHandler)Delegate.Combine(valueChanged, value);
                } while (System.Threading.Interlocked.CompareExchange(ref m_valueChanged, newValueChanged, valueChanged) != valueChanged);
            }
            remove
            {
                EventHandler valueChanged;
                EventHandler newValueChanged;
                do
                { //Just in case we are contending with another thread, read ValueChanged and compare/exchange in loop until we swap in our delegate.
                    valueChanged = m_valueChanged;
                    newValueChanged = (EventHandler)Delegate.Remove(valueChanged, value);
                } while (System.Threading.Interlocked.CompareExchange(ref m_valueChanged, newValueChanged, valueChanged) != valueChanged);
            }
        }

        protected void OnValueChanged(EventArgs e)
        {
            // The handler is copied first, so a concurrent removal cannot turn it null between the
            // check and the call.
            var handler = m_valueChanged;
            if (handler != null) handler(this, e);
        }

        /// <summary>
        /// Handles display prepare events. When the output is not valid, <see cref="m_lastValue"/> is cleared and a value change is raised.
        /// </summary>
        /// <param name="e">The prepare data.</param>
        public override void Prepare(PrepareEventArgs e)
        {
            bool changedValue = false;
            // Validity and the cleared value change together under the lock, while notification
            // happens outside the lock so handlers never run holding it.
            lock (m_dataLock)
            {
                m_ioValidity = e.OutputValid;
                //Check for the OutputValid flag.
                if(m_ioValidity != OutputValidity.OutputValid)
                {
                    //Clear the last value as the output is not valid.
                    m_lastValue = null;
                    changedValue = true; 
                }
            }
            if(changedValue)
                AssignableStateUpdate();
        }
        public override void Display(ValueEventArgs e)
        {
            lock (m_dataLock)
            {
                // Values are dropped while the output is not valid, so m_lastValue stays null
                // after an invalid prepare.
                if (m_ioValidity != OutputValidity.OutputValid)
                {
                    return;
                }
                m_lastValue = e;
            }
            AssignableStateUpdate();
        }

        private void AssignableStateUpdate()
        {
            FunctionValueChanged();
            OnValueChanged(EventArgs.Empty);
        }

        protected virtual void FunctionValueChanged()
        {

        }

        /// <summary>
        /// Allow access to the last value of the control.
        /// </summary>
        /// <returns>The last thrown back value event of this control's function.</returns>
        public ValueEventArgs Value
        {
            // Falls back to the default, which itself may be null, whenever no valid value has
            // been displayed; this read takes no lock.
            get { return m_lastValue ?? m_defaultValue; }
        }

    }
}
