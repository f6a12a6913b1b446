namespace PRIRORA.UIFramework.Assigner
{
   using System;
   using System.Collections.Generic;
   using AssignerLib;
   using NetworkTypes;

   /// <summary>
   /// View model for a set of integers: shows values received from the remote side and asks it for
   /// changes instead of editing the set locally.
   /// </summary>
   public class IntHashSetAssignerControlViewModel : AssignerControlViewModel
   {
      #region Fields
      private HashSet<int> valuesToken = new HashSet<int>();
      #endregion Fields

      #region Constructors
      public IntHashSetAssignerControlViewModel()
      {
      }
      #endregion Constructors

      #region Properties
      public HashSet<int> Value
      {
         get => valuesToken;
         set
         {
            // The set is stored by reference, so later changes made by the caller to that set show
            // here without raising either event.
            valuesToken = value;
            OnPropertyChanged(nameof(Value));
            OnValueChanged();
         }
      }
      #endregion Properties

      #region Methods
      /// <summary>
      /// Sends the request only; Value stays unchanged until the remote side answers through
      /// HandleDisplay. With no channel attached the request is dropped silently.
      /// </summary>
      public void RequestSetValue(HashSet<int> set)
      {
         if (EventAssignerControl == null)
         {
            return;
         }

         EventAssignerControl.Send(new IntHashSetValueEventArgs(set));
      }

      /// <summary>
      /// <para>Handler to implement to parse parameter and performing actions when
      /// the event is received.</para>
      /// </summary>
      /// <param name="e">Value Event arguments</param>
      protected override void HandleDisplay(ValueEventArgs e)
      {
         // Arguments of any other type are ignored, so Value only ever takes sets from
         // IntHashSetValueEventArgs.
         if (!(e is IntHashSetValueEventArgs args))
            return;

         Value = args.IntHashSetValue;
      }

      /// <summary>
      /// <para>Handler to implement what actions are to take when the
      /// service, is to be prepared. This override does nothing</para>
      /// </summary>
      /// <param name="prepareEventArgs">
      /// Prepare event arguments.
      /// </param>
      protected override void HandlePrepare(PrepareEventArgs prepareEventArgs)
      {
      }
      #endregion Methods

      #region Events
      public event EventHandler ValueChanged;

      protected void OnValueChanged()
      {
         ValueChanged?.Invoke(this, new EventArgs());
      }
      #endregion Events
   }
}
