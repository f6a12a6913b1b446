using PRIRORA.RoutingEngine;

namespace MidiIO
{
   /// <summary>
   /// Collects the MIDI sources that feed a MIDI destination.
   /// </summary>
   public sealed class MenuItemSettings : MemoryConverterAspectToken<OptionsLoader, CommandToken>
   {
   }
}
