/*
 * Specialises DynamicEqProcess as a two-band dynamic EQ with meter type 6, its own main and
 * sidechain start slots, init code 5200, and one get/set code pair for each parameter.
 */
namespace PRIRORA.AudioEngineLib
{
   public sealed class DynamicEq2Process : DynamicEqProcess
   {
      /// <summary>
      /// The code pairs follow the base parameter order, so the gain range, static gain and EQ type
      /// codes run downward.
      /// </summary>
      public DynamicEq2Process(ISendsToConnections connections, int deqNum)
         : base(connections, deqNum, 6, 2, FixedRoutes.DYNAMIC_EQ_2_START_SLOT, FixedRoutes.DYNAMIC_EQ_2_SC_START_SLOT,
            5200,
            new MsgCodes(5203, 5202),
            new MsgCodes(5205, 5204),
            new MsgCodes(5207, 5206),
            new MsgCodes(5209, 5208),
            new MsgCodes(5211, 5210),
            new MsgCodes(5213, 5212),
            new MsgCodes(5215, 5214),
            new MsgCodes(5217, 5216),
            new MsgCodes(5219, 5218),
            new MsgCodes(5221, 5220),
            new MsgCodes(5227, 5226),
            new MsgCodes(5225, 5224),
            new MsgCodes(5223, 5222),
            new MsgCodes(5229, 5228)
         )
      {}
   }
}
