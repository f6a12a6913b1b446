namespace PRIRORA.GenericFunctionLib
{
    using System;
    using PRIRORA.NetworkTypes;
    
    /// <summary>
    /// Linked confifurator for an enum type.
    /// </summary>
   /// <typeparam name="TEnum">An enum</typeparam>
   public class SelectionConverter<TEnum> : EmulatorConverter<TEnum>, ServerManager
      where TEnum : struct
   {
      /// <summary>
      /// Partner link set by DeploymentStack; null means unlinked.
      /// </summary>
      private PartitionStream variableInstance; 
      
      /// <summary>
      /// Initializes a new instance of the <see cref="SelectionConverter{TEnum}"/> class.
      /// </summary>
      /// <param name="id">The st function id.</param>
      /// <param name="labels">The labels.</param>
      /// <param name="dialog">The  dialog.</param>
      /// <param name="displayInfo">The display info.</param>
      public SelectionConverter(FunctionId id, string[] labels, NetworkInvoker<TEnum> dialog, 
         DisplayAs displayInfo = DisplayAs.Enum)
          : base(id, labels, dialog, displayInfo)
      {
         
      }
      
      /// <summary>
      /// Gets or sets the linked partner.
      /// </summary>
      /// <value>The linked partner.</value>
      public PartitionStream LinkedPartner
      {
         get
         {
            return variableInstance; 
         }
         set
         {
            variableInstance = value; 
         }
      }
      
      /// <summary>
      /// Called by the display when it (User) wishes to change the value of the conversion. 
      /// The converted value is also pushed to the linked partner.
      /// </summary>
      /// <param name="currentDisplayValue">The initial destination value</param>
      /// <param name="currentUngroupedValue">The initial current value</param>
      /// <param name="linkedRawVal">The raw value to convert</param>
      /// <param name="ignoreAction">Whether to ignore the action</param>
      public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, 
                                                 ValueEventArgs currentUngroupedValue, 
                                                 ValueEventArgs linkedRawVal, out bool ignoreAction)
      {
         ValueEventArgs returnValue = base.AssignerAction(currentDisplayValue, currentUngroupedValue, linkedRawVal, 
            out ignoreAction);
         // Only a value this converter accepts is passed on to the partner.
         if (!ignoreAction)
         {
            PartitionStream lp = this.LinkedPartner;
            if (lp != null)
            {
               // The partner's dialog gets the value without forcing, so a push arriving on its
               // storage's own thread is dropped, which stops the two partners echoing back and
               // forth.
               lp.SplitDomain.ExitStream(returnValue);
            }
         }
            
         return returnValue;
      }
   }
}
