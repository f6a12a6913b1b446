/*
 * A control that ignores Prepare and Display and turns an integer input into a switch press or
 * release.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
namespace USBTiles
{
  public class LineFactoryServerLayout : TreeNodeFactoryServerLayout
  {
    public LineFactoryServerLayout( string nextPropStore, AssignerRegularity syncObjectCache, int activeManager, int wrapperDisposed, AddinQueueServerLayout firstName ) : base( nextPropStore, syncObjectCache, activeManager, wrapperDisposed, firstName )
    {
    }
    public override void Prepare( PrepareEventArgs e )
    {
    }
    public override void PrintWindow( int nextPropStore )
    {
      // A positive value sends Press; zero or a negative value sends Release. For example 1 gives
      // Press, while 0 and -3 both give Release.
      Send( nextPropStore > 0 ? SwitchValueEventArgs.Press : SwitchValueEventArgs.Release );
    }
    public override void Display( ValueEventArgs e )
    {
    }
  }
}
