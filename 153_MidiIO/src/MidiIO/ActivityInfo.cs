/*
 * Turns MIDI output-action events into MIDI input events. DeleteAspect takes the action's message
 * and raises generatorID with it wrapped in a CommandToken, once per channel when the action
 * targets every channel.
 */
using System;
using PRIRORA.RoutingEngine;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.NetworkTypes.OutputActionLib;
using RoutingPoint = PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingPoint;


namespace MidiIO
{
    /// <summary>
    /// Provides a MIDI source that is fed by MIDI output-actions.
    /// </summary>
    public class ActivityInfo : ProjectTypeAspectToken, OptionsLoader
   {
      #region Events
        /// <summary>
        /// Raised for each message that DeleteAspect produces, with this instance as sender.
        /// </summary>
        public event EventHandler<CommandToken> generatorID;

      /// <summary>
      /// Causes the "generatorID" event to occur.
      /// </summary>
      /// <param name="ev"><see cref="CommandToken"/><br></br>Responder Function</param>
      private void OnWantsMidiMessages(CommandToken ev)
      {
          // Copying the delegate to a local first means a handler removed between the check and
          // the call cannot leave a null to invoke.
          EventHandler<CommandToken> er = generatorID;
          if (er != null) er(this, ev);
      }
      #endregion

      public void DeleteAspect(MidiOutputActionEventArgs ev)
      {
          MidiMessage msg = ev.Message;

          if (ev.SendToAllChannels)
          {
              // Channels 0 through 15 give sixteen events, each carrying the message rebuilt on
              // that channel by CloneOnChannel. The method then returns, so the unchanged message
              // is not also raised.
              for (byte i = 0; i <= 15; i++)
              {
                  msg = msg.CloneOnChannel(i);
                  OnWantsMidiMessages(new CommandToken(msg));
              }

              return;
          }

         OnWantsMidiMessages(new CommandToken(msg));
      }

      public const int generator = 1;

      string StreamSerializerAspectToken.CleanRegistry
      {
          // The inherited AllocateTreeNode value follows the prefix, e.g. "Output 4" for a value
          // of 4.
          get { return "Output " + AllocateTreeNode; }
      }

      RoutingPoint StreamSerializerAspectToken.LoadPartition
      {
          get { return RoutingPoint.Output; }
      }

      public ActivityInfo(int id)
         : base(id, generator)
      {
      }
   }
}
