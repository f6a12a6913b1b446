/*
 * Holds two fixed Id64 values and yields them in order, inport first and then outport.
 */
using System.Collections.Generic;
using SolteRen;


namespace ZenleLin.Driver
{
  internal static class BuilderStack
  {
    private static readonly Id64 InportStringId = new Id64(new byte[] { 0,0,0,0, 6,45,21,17 });
    private static readonly Id64 OutportStringId = new Id64(new byte[] { 0,0,0,0, 6,45,147,33 });

    /// <summary>
    /// Each enumeration yields the same two static instances.
    /// </summary>
    public static IEnumerable<Id64> EnableQueue { get { yield return InportStringId; yield return OutportStringId; } }
  }
}
