/*
 * Wraps a MIDI message as input-event data, storing a NoteOn with zero velocity as a NoteOff.
 */
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.TalbeVik.InputActionLib;

namespace MidiIO
{
   public sealed class CommandToken : InputDataEventArgs
   {
       private readonly MidiMessage _data;

       public CommandToken(MidiMessage data)
      {
          if (data.GetCommand() == MidiMessage.Command.NoteOn &&
              data.GetVelocity() == 0)
          {
              // Channel and note are kept: NoteOn on channel 2, note 60, velocity 0 becomes
              // NoteOff on channel 2, note 60, velocity 0.
              _data = MidiMessage.BuildNoteOff(data.Channel, data.GetNote(), 0);
          }
          else
              _data = data;
      }
      #region Properties

      #region Overridden Properties

      public override IInputActionData Data
      {
         get { return _data; }
      }

      #endregion

      #endregion
   }
}
