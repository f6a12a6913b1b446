namespace PRIRORA.GenericFunctionLib
{
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using System.Diagnostics;
    using PRIRORA.AssignerLib;
    
   /// <summary>
   /// A generic (non-converting) assigner
   /// </summary>
   public abstract class PartitionStream : DisableableAssignerFunction
   {
      /// <summary>
      /// The number of datasets connected through a converter.
      /// </summary>
      public const int activeValues = 4;
      
      /// <summary>
      /// The grp dialog
      /// </summary>
      private readonly DialogCollection valuesCollection;
      /// <summary>
      /// Used to store the value when forwarding is blocked.
      /// </summary>
      private ValueEventArgs cancelEnabled;
      
      /// <summary>
      /// Gets the dialog.
      /// </summary>
      /// <value>The dialog.</value>
      public DialogCollection SplitDomain
      {
         // The dialog this assigner forwards input to and takes limited values from.
         get
         {
            return this.valuesCollection;
         }
      }
      
      /// <summary>
      /// Initializes a new instance of the <see cref="PartitionStream"/> class.
      /// </summary>
      /// <param name="id">The st function id.</param>
      /// <param name="displayInfo">The display info.</param>
      /// <param name="legends">The legends.</param>
      /// <param name="dialog">The grp dialog.</param>
      /// <param name="displayUnits">The display units.</param>
      protected PartitionStream(FunctionId id, DisplayAs displayInfo, string[] legends, DialogCollection dialog, 
         DisplayUnits displayUnits = DisplayUnits.GenericFunctionData)
         : base(id, displayInfo, null, InputValidity.Valid, OutputValidity.Undetermined, displayUnits)
      {
         // The dialog is kept for the life of the assigner; Input and OrderWindow both depend on
         // it.
         this .valuesCollection = dialog;
         base.AddLegends(legends);
      }
      
      /// <summary>
      /// Initializes a new instance of the <see cref="PartitionStream"/> class.
      /// </summary>
      /// <param name="originalName">Name of the original.</param>
      /// <param name="frequency">The frequency.</param>
      /// <param name="componentId">The component id.</param>
      /// <param name="instanceNo">The instance no.</param>
      /// <param name="displayInfo">The display info.</param>
      /// <param name="labels">The labels.</param>
      /// <param name="dialog">The grp dialog.</param>
      /// <param name="displayUnits">The display units.</param>
      protected PartitionStream(string originalName, AssignerRegularity frequency, int componentId, int instanceNo, 
         DisplayAs displayInfo, string[] labels, DialogCollection dialog, DisplayUnits displayUnits = DisplayUnits.GenericFunctionData)
          : this(new FunctionId(originalName, frequency, componentId, instanceNo), displayInfo, labels, dialog, displayUnits)
      {
      }
      
      /// <summary>
      /// The source for the severity trace switch.
      /// </summary>
      private static readonly SeverityTraceSource idSrc = 
         new SeverityTraceSource("GenericAssignerFunction", true);
      
      /// <summary>
      /// Actually called by the various Input methods
      /// </summary>
      /// <param name="sourceVal">The raw referenceValue.</param>
      protected override void Input(ValueEventArgs sourceVal)
      {
         ValueEventArgs rawVal = sourceVal;
         // Every input from a display goes through the dialog filter before anything else happens.
         this.valuesCollection.ExtractQueue(rawVal);
      }
      
      /// <summary>
      /// Abstract method that renders the Raw scale to Output scale and returns it.
      /// </summary>
      /// <param name="currentDisplayValue">The initial destination value.</param>
      /// <param name="currentUngroupedValue">The initial current value.</param>
      /// <param name="linkedRawVal">The raw value passed for conversion.</param>
      /// <param name="ignoreAction">Whether to ignore the action.</param>
      /// <returns>The converted value.</returns>
      public abstract ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, 
                                                 ValueEventArgs linkedRawVal, out bool ignoreAction);
                                                 
      /// <summary>
      /// Default conversion to output: returns the display value unchanged.
      /// </summary>
      /// <param name="currentDisplayValue">The display value.</param>
      /// <param name="currentUngroupedValue">The initial current value.</param>
      /// <param name="linkedRawVal">The raw value passed for conversion.</param>
      /// <returns>The output value.</returns>
      public virtual ValueEventArgs TestDirectory(ValueEventArgs currentDisplayValue, 
                                                 ValueEventArgs currentUngroupedValue, 
                                                 ValueEventArgs linkedRawVal)
      {
         // Derived classes override this to convert to output; the default passes the display
         // value through unchanged.
         idSrc.TraceEvent(TraceEventType.Verbose,
                                 0, 
                                 "Using default convert to output for {0}", 
                                 this);
         return currentDisplayValue;
      }
      
      /// <summary>
      /// Used to update the generic function, dependants, etc.
      /// </summary>
      /// <param name="newValue">New value</param>
      public void OrderWindow(ValueEventArgs newValue)
      {
         // This is a test for a null applied value being set
         this.cancelEnabled = newValue;
         
         // A null value ends the lockout, so displays are refreshed from the dialog's present
         // values.
         if (newValue == null)
         {
            this.RemoveDeployment(this.valuesCollection.CurrentDisplayValue, 
               this.valuesCollection.CurrentUngroupedValue, this.valuesCollection.CurrentValue);
            return;
         }
         
         // Get a limited version of the value from the dialog
         // The edge case where this code can fire is where an internality
         // has a value supplied directly rather than it's current being forwarded 
         // via this method.
         ValueEventArgs limitedVal = this.valuesCollection.LimitOutputValue(newValue);
         // A non-null value starts a lockout: it is kept and sent to displays, and SortPackage
         // stops forwarding until a null is supplied.
         this.RemoveDeployment(limitedVal, limitedVal, limitedVal);
      }
      
      /// <summary>
      /// Called by the dialog to forward its values to the displays.
      /// </summary>
      /// <param name="currentDisplayValue">The results of the conversion</param>
      /// <param name="currentUngroupedValue">The initial current value.</param>
      /// <param name="linkedRawVal">linkedRawVal passed here for speedy stats</param>
      public void SortPackage(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, 
         ValueEventArgs linkedRawVal)
      {
         // If cancelEnabled isn't null, means that we're in a forwarding lockout, 
         // so don't forward
         if (this.cancelEnabled == null)
         {
            // While locked out, dialog updates are dropped and not queued, so displays show the
            // lockout value until it is cleared.
            this.RemoveDeployment(currentDisplayValue, currentUngroupedValue, linkedRawVal);
         }
      }
      
      /// <summary>
      /// Notify displays capable of receiving outValue
      /// </summary>
      /// <param name="currentDisplayValue">The result of the conversion.</param>
      /// <param name="currentUngroupedValue">The initial current value.</param>
      /// <param name="linkedRawVal">In passed here for speedy stats</param>
      protected virtual void RemoveDeployment(ValueEventArgs currentDisplayValue, 
         ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawVal)
      {
         ValueEventArgs currentOutValue = this.TestDirectory(currentDisplayValue, 
            currentUngroupedValue, linkedRawVal);
         // Displays receive the output-scale value, not the raw one.
         this.SendToDisplays(currentOutValue);
      }
   }
}
