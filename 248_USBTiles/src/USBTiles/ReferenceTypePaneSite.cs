/*
 * Turns an integer input into switch events drawn from three shared static instances: a positive
 * value sends Touch followed by Press, and zero or below sends only Press2.
 */
using PRIRORA.NetworkTypes;

namespace USBTiles {
  public class ReferenceTypePaneSite : ImageInfoPaneSite {
    public ReferenceTypePaneSite(string childHandler, AssignerRegularity sessionPosition, int idInstance, int userDataAvailable, SolutionPaneSite containerInstance) : base(childHandler, sessionPosition, idInstance, userDataAvailable, containerInstance) {
    }

    /// <summary>
    /// These event objects are created once for the type and shared by every instance, so each Send
    /// passes the same object every time.
    /// </summary>
    private static readonly SwitchValueEventArgs cancelHandle = new SwitchValueEventArgs(SwitchEventType.Touch);
    private static readonly SwitchValueEventArgs generatorList = new SwitchValueEventArgs(SwitchEventType.Press);
    private static readonly SwitchValueEventArgs firstValues = new SwitchValueEventArgs(SwitchEventType.Press2);

    public override void Prepare(PrepareEventArgs e) {
    }

    public override void EnableComponent(int childHandler) {
      if (childHandler > 0) {
        Send(cancelHandle);
        Send(generatorList);
        }
      else {
        Send(firstValues);
        }
      }

    public override void Display(ValueEventArgs e) {
    }
  }
}
