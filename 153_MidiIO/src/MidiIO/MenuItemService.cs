/*
 * Base for MIDI output points. Each instance owns a MenuItemSettings collection of feeding
 * sources, and every message arriving through that collection's activeFont event first goes to the
 * derived class's CheckAspect and is then raised again as wrapperToken. Dispose and the finalizer
 * both go through JoinAction, which only does work when disposing is true.
 */
using System;
using PRIRORA.Severity;
using PRIRORA.RoutingEngine;
using PRIRORA.NetworkTypes.MidiLib;
using RoutingPoint = PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingPoint;

namespace MidiIO
{
   /// <summary>
   /// Provides basic functionality for MIDI output-devices
   /// </summary>
   public abstract class MenuItemService : PageInvoker, IDisposable
   {
      #region Events
      public event EventHandler<CommandToken> wrapperToken;

      protected void ProcessContext(CommandToken ev)
      {
          EventHandler<CommandToken> er = wrapperToken;
          if (er != null) er(this, ev);
      }

      private void UpdateConfig(object sender, OptionsSettingsAspectToken<CommandToken> e)
      {
          // CheckAspect runs before the event, so an exception thrown there stops the message from
          // being raised. The same CommandToken object is then forwarded rather than a new one.
          CheckAspect(e.Activity.Data as MidiMessage);

          ProcessContext(e.Activity);
      }

      #endregion Events

      #region Instance Variables

      protected readonly SeverityTraceSource nameToken;
      private readonly int _id;

      #endregion Instance Variables

      #region Constructors

      protected MenuItemService(int id, SeverityTraceSource traceSource)
      {
         _id = id;
         nameToken = traceSource;

         // The subscription made here is removed only in JoinAction(true), so it lasts until
         // Dispose is called.
         SourceSummer = new MenuItemSettings();
         SourceSummer.activeFont += UpdateConfig;
      }

      #endregion Constructors

      #region Interface Implementations

      #region IMidiIODevice Members

      /// <summary>
      /// Called before a received message is passed on, to allow adjustments to the MIDI-data.
      /// <para>
      /// An exception thrown here keeps the message from being passed on.
      /// </para>
      /// </summary>
      /// <param name="data">Contains the MIDI Message about to be passed on</param>
      protected abstract void CheckAspect(MidiMessage data);

      int MenuContextAspectToken<int>.AllocateTreeNode
      {
         get { return _id; }
      }

      string StreamSerializerAspectToken.CleanRegistry
      {
         get { return "Output"; }
      }

      RoutingPoint StreamSerializerAspectToken.LoadPartition
      {
         get { return RoutingPoint.Output; }
      }
      #endregion

      #endregion Interface Implementations

      #region Properties
      public MemoryConverterAspectToken<OptionsLoader, CommandToken> SourceSummer { get; private set; }
      #endregion Properties

      #region Finalizers
      ~MenuItemService()
      {
         // The finalizer passes false, so JoinAction returns at once and touches no managed
         // objects during finalization.
         JoinAction(false);
      }
      #endregion

      #region IDisposable Members
      public void Dispose()
      {
         JoinAction(true);

         // The cleanup has already run, so finalization is no longer needed.
         GC.SuppressFinalize(this);
      }

      #endregion

      /// <summary>
      /// An override that skips calling this base method leaves the activeFont subscription and the
      /// collection in place.
      /// </summary>
      protected virtual void JoinAction(bool disposing)
      {
         if (!disposing)
            return;
         if (SourceSummer != null)
         {
             SourceSummer.activeFont -= UpdateConfig;

             SourceSummer.Dispose();
         }

         // Nulling the property makes repeated Dispose calls skip the cleanup block.
         SourceSummer = null;
      }
   }
}
