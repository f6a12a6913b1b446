using System;
using PRIRORA.RoutingEngine;

namespace MidiIO
{
   /// <summary>
   /// A MIDI destination that passes on the messages it receives.
   /// </summary>
   public interface PageInvoker : DeviceResolverAspectToken<OptionsLoader, CommandToken>, ActionContextAspectToken, StreamSerializerAspectToken, MenuContextAspectToken<int>
   {
      /// <summary>
      /// Raised with each message this destination passes on.
      /// </summary>
      event EventHandler<CommandToken> wrapperToken;
   }
}
