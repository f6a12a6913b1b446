using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    /// Assigner function tied to a single designer. Input from the device goes to the designer, and
    /// the designer's values go out to the displays.
    /// </summary>
    public abstract class MethodStack : DisableableAssignerFunction
    {
        public const int categoryCount = 4;

        private readonly IconDesigner   designer; // Group Controller

        /// <summary>
        /// While this is non-null it replaces the designer's values on the displays, and SearchFile
        /// updates are held back.
        /// </summary>
        private ValueEventArgs attachedValue;

        /// <summary>
        /// Decides which value the designer should change to when a new value is requested,
        /// and whether the change is restricted.
        /// </summary>
        /// <param name="displayValue">
        /// The value currently displayed
        /// </param>
        /// <param name="ungroupedValue">
        /// The last value applied to the designer
        /// </param>
        /// <param name="requestedVal">
        /// The value being requested
        /// </param>
        /// <param name="restricted">
        /// Set to true if the change is restricted
        /// </param>
        /// <returns>
        /// Your implementations should return what the new state should be.
        /// </returns>
        public abstract ValueEventArgs ListPartition(ValueEventArgs displayValue, ValueEventArgs ungroupedValue, ValueEventArgs requestedVal, out bool restricted);
        
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("GenericAssignerFunction", true);

        protected MethodStack(FunctionId functionId, DisplayAs displayAs, string[] legends, IconDesigner designer, DisplayUnits displayUnits = DisplayUnits.Other)
            : base(functionId, displayAs, null, InputValidity.Never, OutputValidity.Exists, displayUnits, LedColourType.Off)
        {
            this.designer = designer;
            AddLegends(legends);
        }

        protected MethodStack(string name, AssignerRegularity regularity, int firstIndex, int secondIndex, DisplayAs displayAs, string[] legends, IconDesigner designer, DisplayUnits displayUnits = DisplayUnits.Other)
            : this(new FunctionId(name, regularity, firstIndex, secondIndex), displayAs, legends, designer, displayUnits)
        {
        }

        public IconDesigner DeleteReference
        {
            get { return designer;  }
        }

        /// <summary>
        /// Handles input for this function: touch events switch copy form on or off,
        /// any other value is forwarded to the designer.
        /// </summary>
        /// <param name="rawVal">
        /// The new state of the device controller.
        /// </param>
        protected override void Input(ValueEventArgs rawVal)
        {
            if (rawVal is TouchValueEventArgs)
            {
                var mytouch = (rawVal as TouchValueEventArgs).TouchValue;

                // Touch down switches copy form on and starts its clock. Every other touch type,
                // including up, switches it off.
                designer.CopyForm = (mytouch == TouchEventType.Down);
            }
            else
            {
                // Pass the value on to the designer.
                ValueEventArgs newMessage = rawVal;
                designer.BuildFile(newMessage);
            }
        }


        /// <summary>
        /// Default conversion to output, which just returns the display value it is handed. Derived classes
        /// are encouraged to override this.
        /// 
        /// </summary>
        public virtual ValueEventArgs TestTextFile(ValueEventArgs displayValue, ValueEventArgs ungroupedValue, ValueEventArgs currentValue)
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "Using default convert to output for {0}", this);
            return displayValue;
        }

        /// <summary>
        /// Sets a value to be sent to the displays instead of the designer's values.
        /// Null returns to showing the designer's values.
        /// </summary>
        public void AttachGroup(ValueEventArgs assignmentGroup)
        {
            // Compared by reference, so the displays are refreshed only when a different instance
            // is attached.
            if (!ReferenceEquals(attachedValue, assignmentGroup))
            {
                attachedValue = assignmentGroup;
                GenerateConnection();
            }
        }

        protected void GenerateConnection()
        {
            var assignmentGroup = attachedValue;

            if (assignmentGroup == null)
            {
                // With nothing attached, the displays go back to the designer's three values.
                ReduceAction(designer.CurrentDisplayValue, designer.CurrentUngroupedValue, designer.CurrentValue);
            }
            else
            {
                // The attached value goes through the designer's display conversion and then fills
                // all three value slots.
                var newVal = designer.JoinCommand(assignmentGroup);
                ReduceAction(newVal, newVal, newVal);
            }
        }

        public void SearchFile(ValueEventArgs displayValue, ValueEventArgs ungroupedValue, ValueEventArgs currentValue)
        {
            // Ignored while a value is attached, so designer updates cannot overwrite the attached
            // value.
            if (attachedValue == null)
            {
                ReduceAction(displayValue, ungroupedValue, currentValue);
            }
        }

        protected virtual void ReduceAction(ValueEventArgs displayValue, ValueEventArgs ungroupedValue, ValueEventArgs currentValue)
        {
            var processedGroup = TestTextFile(displayValue, ungroupedValue, currentValue);
            SendToDisplays(processedGroup);
        }
    }
}
