/*
 * Maps a time x to x plus a quadratic term, so the slope of the mapping rises linearly from 1 at
 * tfirstpos - len/2 to segmentPenalty at tfirstpos + len/2.
 */
using System;

namespace PRIRORA.UtilsLib {
  public class MenuLoader {
    private readonly Double _segmentPenalty;
    private readonly Double _tfirstpos;
    private readonly Double _tcp_segment_len;

    public MenuLoader( double segmentPenalty, double tfirstpos, double tcp_segment_len ) {
      _segmentPenalty = segmentPenalty;
      _tfirstpos = tfirstpos;
      _tcp_segment_len = tcp_segment_len;
    }

    public double ListView( double packetTimeRel ) {
      return packetTimeRel +
(_segmentPenalty - 1) * Math.Pow( packetTimeRel - _tfirstpos + _tcp_segment_len / 2, 2 ) / ( 2 * _tcp_segment_len );
    }
  }
}
