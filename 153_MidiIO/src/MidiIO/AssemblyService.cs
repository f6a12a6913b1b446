/*
 * Represents a MIDI input point fed by other sources. The constructor creates a MenuItemSettings
 * collection and listens to its activeFont event, and each such event is raised again as
 * wrapperToken, carrying the incoming message in a new CommandToken. JoinAction removes that
 * subscription on disposal.
 */
using System;
using PRIRORA.RoutingEngine;
using PRIRORA.NetworkTypes.MidiLib;
using RoutingPoint = PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingPoint;

namespace MidiIO
{
   /// <summary>
   /// Provides basic MIDI input-device functionality.
   /// </summary>
   public class AssemblyService : ProjectTypeAspectToken, PageInvoker
   {
      public const int generator = 1;

      public AssemblyService(int id)
         : base(id, generator)
      {

          // Created per instance, so every AssemblyService owns its own collection of feeding
          // sources.
          SourceSummer = new MenuItemSettings();

          SourceSummer.activeFont += UpdateConfig;
      }

      string StreamSerializerAspectToken.CleanRegistry
      {
          get { return "Input " + AllocateTreeNode; }
      }

      public RoutingPoint LoadPartition
      {
          get { return RoutingPoint.Input; }
      }

      public event EventHandler<CommandToken> wrapperToken;

      private void ProcessContext(CommandToken queryID)
      {
          EventHandler<CommandToken> handler = wrapperToken;
          if (handler != null) handler(this, queryID);
      }

      private void UpdateConfig(object queryID, OptionsSettingsAspectToken<CommandToken> activeFont)
      {
          // Building a new CommandToken applies its NoteOn-to-NoteOff normalization again to the
          // incoming data.
          ProcessContext(new CommandToken(activeFont.Activity.Data as MidiMessage));
      }

      public MemoryConverterAspectToken<OptionsLoader, CommandToken> SourceSummer { get; private set; }

      protected override void JoinAction(bool disposing)
      {
         try
         {
            // When disposing is false, the return still passes through finally, so the base
            // JoinAction runs in both cases.
            if (!disposing)
               return;

            if (SourceSummer != null)
            {
               SourceSummer.activeFont -= UpdateConfig;

               SourceSummer.Dispose();
            }

            // Setting the property to null makes a second disposal skip the unsubscribe and
            // Dispose calls.
            SourceSummer = null;
         }
         finally
         {
            base.JoinAction(disposing);
         }
      }
   }
}
