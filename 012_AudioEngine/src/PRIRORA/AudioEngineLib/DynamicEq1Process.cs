/*
 * Specialises DynamicEqProcess as a one-band dynamic EQ with meter type 7, its own main and
 * sidechain start slots, init code 5300, and one get/set code pair for each parameter.
 */
namespace PRIRORA.AudioEngineLib
{
   public sealed class DynamicEq1Process : DynamicEqProcess
   {
      /// <summary>
      /// The code pairs follow the base parameter order, so the gain range, static gain and EQ type
      /// codes run downward.
      /// </summary>
      public DynamicEq1Process(ISendsToConnections connections, int deqNum)
         : base(connections, deqNum, 7, 1, FixedRoutes.DYNAMIC_EQ_1_START_SLOT, FixedRoutes.DYNAMIC_EQ_1_SC_START_SLOT,
            5300,
            new MsgCodes(5303, 5302),
            new MsgCodes(5305, 5304),
            new MsgCodes(5307, 5306),
            new MsgCodes(5309, 5308),
            new MsgCodes(5311, 5310),
            new MsgCodes(5313, 5312),
            new MsgCodes(5315, 5314),
            new MsgCodes(5317, 5316),
            new MsgCodes(5319, 5318),
            new MsgCodes(5321, 5320),
            new MsgCodes(5327, 5326),
            new MsgCodes(5325, 5324),
            new MsgCodes(5323, 5322),
            new MsgCodes(5329, 5328)
            )
      {}
   }
}
