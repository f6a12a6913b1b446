/*
 * Gives a plain ProcessingBlock for any regularity and regular, with no auto section and an
 * optional LED colour.
 */
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
  internal class ConnectionDesigner
    : ProcessingBlock
  {
    public ConnectionDesigner(AssignerRegularity regularity, int regular, LedColourType colour = LedColourType.NotSet)
      : base(regularity, regular, AutoSection.NotSet, colour)
    {
    }
  }
}
