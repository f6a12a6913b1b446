/*
 * Configures the crossfading EQ-with-gain base for draw EQs, passing fixed values, an output start
 * slot, message codes and a display name, then calls Init.
 */
namespace PRIRORA.AudioEngineLib
{
   public sealed class DrawEQProcess : CrossfadingEqWithGainFxProcess
   {
      public DrawEQProcess(ISendsToConnections connections, int drawEqNum)
         : base(connections, drawEqNum, 16, FixedRoutes.DRAW_EQ_START_SLOT,
            4300,
            4303,
            4305,
            4304,
            4307,
            4306,
            4309,
            4308,
            "Draw EQs")
      {
         Init();
      }

   }
}
