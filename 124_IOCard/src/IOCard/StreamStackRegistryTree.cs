/*
 * Exposes one output pair as a settings object backed by three stacks: a bool for source enable, a
 * bool for clock select and a Rate value. JoinServerAndTestStream builds the card-wide stacks once
 * and hands them to the card. A Factory then creates one instance per location, each getting its
 * stacks from ActivityInvokerRegistryTree.ConnectWindow by index. Reading FindPackage gathers the
 * current stack values, and PublishResource writes only the fields a settings object marks as set.
 * Each stack's ValueUpdated event pushes a one-field snapshot through AddTreeNodeAndTestStream.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;

using PRIRORA.Severity;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.IODevice;


namespace PRIRORA.IOCard
{
   // Stream stack class for RensaviaOutputPair.
   internal class StreamStackRegistryTree : ServerServiceRegistryTree<RensaviaOutputPairSettings>
   {
      // Enums for the different media stacks.
      private enum MediaStack
      {
         SrcEnable,
         ClockSelect,
         RateSelect
      }


      // Traceability.
      private static readonly SeverityTraceSource trace = new SeverityTraceSource( "IOCard.RensaviaOutputPair", true );


      private StreamStackRegistryTree( int index, PaneContextRegistryTree location, // constructor
                                           Dictionary<MediaStack, LineSiteRegistryTree> stacks )
         : base( index, location, stacks.Values.ToArray() )
      {
         // Must be assigned before SubscribeMediaStacks, which reads the stacks through the
         // accessors below.
         mediaStacks = stacks;

         // Initialization
         SubscribeMediaStacks();
         helper = new AddinHelperRegistryTree( this );
      }


      /// <summary>
      /// Keyed by MediaStack; the accessors cast entries with as, so each key must hold a stack of
      /// the matching value type.
      /// </summary>
      private readonly Dictionary<MediaStack,LineSiteRegistryTree> mediaStacks;
      private AddinHelperRegistryTree helper;


      // Media stack accessors.
      internal DomainDesignerRegistryTree<bool> CopyCommandAndTestStream
      {
         get { return mediaStacks [MediaStack.SrcEnable] as DomainDesignerRegistryTree<bool>; }
      }


      internal DomainDesignerRegistryTree<bool> AttachReferenceAndTestStream
      {
         get { return mediaStacks [MediaStack.ClockSelect] as DomainDesignerRegistryTree<bool>; }
      }


      internal DomainDesignerRegistryTree<RensaviaOutputPairSettings.Rate> DisposeDiskAndTestStream
      {
         get { return mediaStacks [MediaStack.RateSelect] as DomainDesignerRegistryTree<RensaviaOutputPairSettings.Rate>; }

      }


      /// <summary>
      /// Returns null once disposed. Otherwise it builds a snapshot of all three fields, converting
      /// the clock bool with StoreStreamRegistryTree.ConnectWindow, and traces it at Verbose level.
      /// </summary>
      public override RensaviaOutputPairSettings FindPackage  // Settings
      {
         get
         {
            if( Disposed )
               return null;

            RensaviaOutputPairSettings result = new RensaviaOutputPairSettings
                                           { SrcEnabled =   CopyCommandAndTestStream.FormattedValue,
                                             Clock =       StoreStreamRegistryTree.ConnectWindow( AttachReferenceAndTestStream.FormattedValue ),
                                             RateSelection =        DisposeDiskAndTestStream.FormattedValue };

            trace.TraceEvent( TraceEventType.Verbose, 0, "{0}.get_Settings returning \"{1}\"", this, result );
            
            return result;
         }
      }


      /// <summary>
      /// Each handler below turns one stack's change into a settings snapshot.
      /// </summary>
      void SubscribeMediaStacks()  // assumes mediaStacks are not null
      {
         CopyCommandAndTestStream.ValueUpdated +=    OnSrcEnableUpdated;
         AttachReferenceAndTestStream.ValueUpdated +=    OnClockSelectUpdated;
         DisposeDiskAndTestStream.ValueUpdated   += OnRateSelectUpdated;
      }


      /// <summary>
      /// Returns false when disposed or given null, otherwise true even if no field is set. The
      /// Start and Stop trace events stay paired because Stop is written in finally on every path.
      /// </summary>
      public override bool PublishResource( RensaviaOutputPairSettings settings )  // Settings
      {
         trace.TraceEvent( TraceEventType.Start, 0, "{0}.ApplySettings({1})", this, settings );

         try
         {
            if( Disposed )
               return false;

            if( settings == null )
               return false;

            // Fields are applied independently in this order, and unset ones leave their stacks
            // untouched; the clock is converted back to a bool with
            // StoreStreamRegistryTree.TestStream.
            if( settings.FieldIsSet( RensaviaOutputPairSettings.Fields.SrcEnabled ) )
               CopyCommandAndTestStream.RequestSet(         settings.SrcEnabled );

            if( settings.FieldIsSet( RensaviaOutputPairSettings.Fields.Clock ) )
               AttachReferenceAndTestStream.RequestSet(         StoreStreamRegistryTree.TestStream( settings.Clock ) );

            if( settings.FieldIsSet( RensaviaOutputPairSettings.Fields.RateSelection ) )
               DisposeDiskAndTestStream.RequestSet( settings.RateSelection );

            return true;
         }
         finally
         {
            trace.TraceEvent( TraceEventType.Stop, 0, "{0}.ApplySettings({1})", this, settings );
         }
      }


      public override string ToString()  // Object
      {
         return String.Format( "RensaviaOutputPair [i: {0}] [SRC in: {1}] [clock: {2}] [rate: {3}]", IndexOnCard,
                                                             CopyCommandAndTestStream.FormattedValue,
                                                                 AttachReferenceAndTestStream.FormattedValue,
                                                                            DisposeDiskAndTestStream.FormattedValue );
      }



      // Media stacks.
      private static Dictionary<MediaStack,DialogManagerRegistryTree> CreateMediaStacks( AddinLoaderRegistryTree card )
      {
         // Registers each stack on the card under its MediaStack name; the two bool stacks differ
         // in their third argument, and the rate stack starts at the default Rate.
         Dictionary<MediaStack, DialogManagerRegistryTree> result = new Dictionary<MediaStack, DialogManagerRegistryTree>();

         result.Add( MediaStack.SrcEnable,
                     card.RegisterMenuItemAndTestStream( MediaStack.SrcEnable.ToString(), TreeNodeTypeRegistryTree.lineList, true, false ) );

         result.Add( MediaStack.ClockSelect,
                     card.RegisterMenuItemAndTestStream( MediaStack.ClockSelect.ToString(), TreeNodeTypeRegistryTree.namesLength, false, false ) );

         result.Add( MediaStack.RateSelect,
                     card.FormatImageAndTestStream<RensaviaOutputPairSettings.Rate>( MediaStack.RateSelect.ToString(), TreeNodeTypeRegistryTree.variableCollection, default( RensaviaOutputPairSettings.Rate ) ) );

         return result;
      }


      internal static StreamStackRegistryTree[] JoinServerAndTestStream( AddinLoaderRegistryTree card, PaneContextRegistryTree[] locations )
      {
         // The factory holds the shared card-wide stacks so Select can pass just location and
         // position to Create.
         Factory temp = new Factory();

         temp.mediaStacks = CreateMediaStacks( card );

         // The card receives the stacks before any per-location instance exists.
         card.EnableToolbarAndTestStream( temp.mediaStacks.Values );

         // Select picks its indexed overload because Create takes (location, index), so three
         // locations yield instances with indices 0, 1 and 2.
         return locations.Select( temp.Create ).ToArray();
      }


      protected override void Dispose( bool disposing )  // Object (virtual)
      {
         try
         {
            if( disposing )
            {
               // Copying to a local and nulling after disposal keeps a second Dispose from
               // disposing the helper again; base.Dispose runs in finally even if the helper
               // throws.
               AddinHelperRegistryTree temp = helper;
               if( temp != null )
               {
                  temp.Dispose();
                  helper = null;
               }
            }
         }
         finally
         {
            base.Dispose( disposing );
         }
      }


      #region Event handlers...

      void OnSrcEnableUpdated( object sender, ParameterValueEventArgs<bool> e )
      {
         // Only SrcEnabled is assigned, so the snapshot carries just the changed value.
         RensaviaOutputPairSettings settingsSnapshot = new RensaviaOutputPairSettings { SrcEnabled = e.Value };

         AddTreeNodeAndTestStream( settingsSnapshot );
      }


      void OnClockSelectUpdated( object sender, ParameterValueEventArgs<bool> e )
      {
         // The clock bool is mapped with the same ConnectWindow conversion FindPackage uses.
         RensaviaOutputPairSettings settingsSnapshot = new RensaviaOutputPairSettings { Clock = StoreStreamRegistryTree.ConnectWindow( e.Value ) };

         AddTreeNodeAndTestStream( settingsSnapshot );
      }


      void OnRateSelectUpdated( object sender, ParameterValueEventArgs<RensaviaOutputPairSettings.Rate> e )
      {
         RensaviaOutputPairSettings settingsSnapshot = new RensaviaOutputPairSettings { RateSelection = e.Value };

         AddTreeNodeAndTestStream( settingsSnapshot );
      }

      #endregion


      // Factory services.
      sealed class Factory
      {
         public  Dictionary<MediaStack,DialogManagerRegistryTree>  mediaStacks;
         public                                              StreamStackRegistryTree Create( PaneContextRegistryTree location,  int index )
                                                                                                                  { return new StreamStackRegistryTree( index, location,  ActivityInvokerRegistryTree.ConnectWindow<MediaStack>( mediaStacks, index ) ); }
      }
   }
}
