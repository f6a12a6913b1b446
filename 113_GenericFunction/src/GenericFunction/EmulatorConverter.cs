using System;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    /// Non-linked confifurator for an enum type.
    /// </summary>
   /// <typeparam name="TEnum">An enum</typeparam>
   public class EmulatorConverter<TEnum> : PartitionStream where TEnum : struct
   {
      /// <summary>
      /// Initializes a new instance of the <see cref="EmulatorConverter{TEnum}"/> class.
      /// </summary>
      /// <param name="id">The st function id.</param>
      /// <param name="labels">The labels.</param>
      /// <param name="dialog">The  dialog.</param>
      /// <param name="displayInfo">The display info.</param>
      public EmulatorConverter(FunctionId id, string[] labels, NetworkInvoker<TEnum> dialog, 
         DisplayAs displayInfo = DisplayAs.Enum)
          : base(id, displayInfo, labels, dialog)
      {
         
      }
      
      /// <summary>
      /// Initializes a new instance of the <see cref="EmulatorConverter{TEnum}"/> class.
      /// </summary>
      /// <param name="originalName">Name of the original.</param>
      /// <param name="frequency">The frequency.</param>
      /// <param name="componentId">The component id.</param>
      /// <param name="instanceNo">The instance no.</param>
      /// <param name="labels">The labels.</param>
      /// <param name="dialog">The  dialog.</param>
      /// <param name="displayInfo">The display info.</param>
      public EmulatorConverter(string originalName, AssignerRegularity frequency, int componentId, 
                              int instanceNo, string[] labels, NetworkInvoker<TEnum> dialog, DisplayAs displayInfo = DisplayAs.Enum)
          : this(new FunctionId(originalName, frequency, componentId, instanceNo), labels, dialog, displayInfo)
      {
      }
      
      /// <summary>
      /// Sets an output value from the raw enum value
      /// </summary>
      /// <param name="currentDisplayValue">The initial destination value</param>
      /// <param name="currentUngroupedValue">The initial current value</param>
      /// <param name="linkedRawVal">The raw value to convert</param>
      /// <param name="ignoreAction">Whether to ignore the action</param>
      /// <returns>An EnumValueEventArgs</returns>
      public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, 
                                                 ValueEventArgs currentUngroupedValue, 
                                                 ValueEventArgs linkedRawVal, out bool ignoreAction)
      {
         // This converter never filters; every enum value is used.
         ignoreAction = false;
         // Any other value type is logged with a stack trace and then rejected by throwing.
         EnumValueEventArgs<TEnum> enumRaw = linkedRawVal as EnumValueEventArgs<TEnum>;
         if (enumRaw == null)
         {
            // A null raw value would throw here on GetType before the intended exception.
            ActionSite.idSrc.TraceEvent(TraceEventType.Error, 0, "linkedRawVal is not an EnumValueEventArgs, it is {0}", linkedRawVal.GetType());
            ActionSite.idSrc.TraceEvent(TraceEventType.Error, 0, "StackTrace:\n{0}", Environment.StackTrace);
            
            throw new ArgumentOutOfRangeException("linkedRawVal is not an EnumValueEventArgs");
         }
         TEnum curVal = enumRaw.EnumValue;
         // A new value object is returned rather than the input.
         return new EnumValueEventArgs<TEnum>(curVal);
      }
      
      /// <summary>
      /// Creates the enum prepare data if needed
      /// and calls the base method to populate base properties.
      /// </summary>
      protected override void CollatePrepareData()
      {
         // Only created when absent, so data set earlier or by a derived class is kept before the
         // base fills the common properties.
         if (this.PrepareData == null)
         {
            this.PrepareData = new EnumPrepareEventArgs<TEnum>();
         }
         base.CollatePrepareData();
      }
   }
}
