/*
 * Evaluates a cubic curve from (startX, startY) to (endX, endY) whose slopes at the two ends are
 * startD and endD, and samples it at evenly spaced points.
 */
namespace PRIRORA.UtilsLib {
  public class EmulatorQueue {
    private readonly double _formulaStartX;
    private readonly double _formulaEndX;
    private readonly double _formulaStartY;
    private readonly double _formulaEndY;
    private readonly double _formulaStartD;
    private readonly double _formulaEndD;

    private readonly double _formulaUppercaseD;
    private readonly double _formulaUppercaseE;

    public EmulatorQueue( double formulaStartX, double formulaEndX, double formulaStartY, double formulaEndY,
      double formulaStartD, double formulaEndD ) {
      _formulaStartX = formulaStartX;
      _formulaEndX = formulaEndX;
      _formulaStartY = formulaStartY;
      _formulaEndY = formulaEndY;
      _formulaStartD = formulaStartD;
      _formulaEndD = formulaEndD;

      // D and E are the end slopes scaled to the interval, minus the rise of the chord. For
      // example, from (0,0) to (1,1) with both slopes 1, D and E are 0 and the curve is the
      // straight line.
      _formulaUppercaseD = _formulaStartD * ( _formulaEndX - _formulaStartX ) - ( _formulaEndY - _formulaStartY );
      _formulaUppercaseE = -_formulaEndD * ( _formulaEndX - _formulaStartX ) + ( _formulaEndY - _formulaStartY );
    }

    public double AddOutline( double formulaX ) {
      // t is 0 at startX and 1 at endX. At both ends the cubic term vanishes, so the curve passes
      // through both end points.
      double formulaT = ( formulaX - _formulaStartX ) / ( _formulaEndX - _formulaStartX );

      return ( 1 - formulaT ) * _formulaStartY + formulaT * _formulaEndY +
             ( formulaT * ( 1 - formulaT ) ) * ( _formulaUppercaseD * ( 1 - formulaT ) + _formulaUppercaseE * formulaT );
    }

    public double[] AddDockingPane( int aSegmentCount ) {
      var rcontrolPoint = new double[ aSegmentCount ];
      // The sample points include both ends: 3 points over 0..10 give x = 0, 5 and 10.
      double dt = ( _formulaEndX - _formulaStartX ) / ( aSegmentCount - 1 );
      for( int i = 0; i < aSegmentCount; ++i ) {
        double packetTimeRel = _formulaStartX + i * dt;
        rcontrolPoint[ i ] = AddOutline( packetTimeRel );
      }
      return rcontrolPoint;
    }
  }
}
