/*
 * Acts as an action parameter that, when asked to become true, requests false on every boolean
 * outlet registered with it, so one call clears them all. Outlets are added through
 * AddStoreAndTestStream and cleared in SetValueInHost, both under a lock on the same list.
 * BuildNetParameter exposes the action as a bool parameter under Name.
 */
using System.Collections.Generic;  // List

using          IODevice;
using SolraLor = PRIRORA.SolraLor;

using        PRIRORA.Severity;


namespace PRIRORA.IOCard
{
   public sealed class DiskProviderRegistryTree : ActionDictionaryRegistryTree
   {
      public DiskProviderRegistryTree( SeverityTraceSource trace )
         : base( new Descriptor( trace ) ) { }
      
      
      public override string Name { get { return "AttentionClearAll"; } }


      #region get/set and specific things

      public override bool FormattedValue { get { return false; } }


      /// <summary>
      /// Only a true request does anything; false returns false without touching the outlets.
      /// </summary>
      public override bool RequestSet( bool value )  // value = true, clear everything
      {
         if( value == false )
            return false;

         return SetValueInHost( true );
      }


      /// <summary>
      /// The argument is ignored. Every outlet gets RequestSet(false) while the list is locked, so
      /// outlets being added at the same time wait, and the result is always true.
      /// </summary>
      protected override bool SetValueInHost( bool formattedValue )
      {
         lock( outlets )
            foreach( DomainDesignerRegistryTree<bool> outlet in outlets )
               outlet.RequestSet( false );  // clear device

         return true;
      }


      public override void BuildNetParameter()
      {
         base.ListResourceAndTestStream = new SolraLor.Parameters.BoolParameter( Name, (SolraLor.Parameters.Parameter<bool>.ISetsValue) this );
      }


      public override bool GetCurrentNativeValue( out ushort nativeValue )
      {
         nativeValue = 0;
         return true;
      }

      #endregion


      #region ClearAll-specific...

      /// <summary>
      /// Duplicates are not filtered, so an outlet added twice is cleared twice.
      /// </summary>
      public void AddStoreAndTestStream( DomainDesignerRegistryTree<bool>[] newOutlets )
      {
         lock( outlets )
            outlets.AddRange( newOutlets );
      }

      #endregion


      private readonly List<DomainDesignerRegistryTree<bool>> outlets = new List<DomainDesignerRegistryTree<bool>>();


      /// <summary>
      /// Supplies the base type with the trace source, ListAssembly set to true and the Action
      /// family.
      /// </summary>
      class Descriptor : DriveOptionsRegistryTree, DialogTokenRegistryTree
      {
         private readonly SeverityTraceSource trace;
         public Descriptor( SeverityTraceSource trace ) { this.trace = trace; }


         SeverityTraceSource DialogTokenRegistryTree.Trace { get { return trace; } }
         bool DialogTokenRegistryTree.ListAssembly { get { return true; } }
         SolraLor.Parameters.Families DialogTokenRegistryTree.EditEmulator { get { return SolraLor.Parameters.Families.Action; } }
      }
   }
}
