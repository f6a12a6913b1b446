/*
 * Specialises DynamicEqProcess as a four-band dynamic EQ with meter type 5, its own main and
 * sidechain start slots, init code 1900, and one get/set code pair for each parameter.
 */
namespace PRIRORA.AudioEngineLib
{
   public sealed class DynamicEq4Process : DynamicEqProcess
   {
      /// <summary>
      /// The code pairs follow the base parameter order, so the gain range, static gain and EQ type
      /// codes run downward.
      /// </summary>
      public DynamicEq4Process(ISendsToConnections connections, int deqNum)
         : base(connections, deqNum, 5, 4, FixedRoutes.DYNAMIC_EQ_4_START_SLOT, FixedRoutes.DYNAMIC_EQ_4_SC_START_SLOT,
            1900,
            new MsgCodes(1903, 1902),
            new MsgCodes(1905, 1904),
            new MsgCodes(1907, 1906),
            new MsgCodes(1909, 1908),
            new MsgCodes(1911, 1910),
            new MsgCodes(1913, 1912),
            new MsgCodes(1915, 1914),
            new MsgCodes(1917, 1916),
            new MsgCodes(1919, 1918),
            new MsgCodes(1921, 1920),
            new MsgCodes(1927, 1926),
            new MsgCodes(1925, 1924),
            new MsgCodes(1923, 1922),
            new MsgCodes(1929, 1928)
         )
      {}
   }
}
