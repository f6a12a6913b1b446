/*
 * Turns an integer component input into a switch event: a positive value sends Press and zero or
 * below sends Press2, while Prepare and Display do nothing.
 */
using PRIRORA.NetworkTypes;

namespace USBTiles {
  public class CommandTreePaneSite : ImageInfoPaneSite {
    public CommandTreePaneSite(string childHandler, AssignerRegularity sessionPosition, int idInstance, int userDataAvailable, SolutionPaneSite containerInstance) : base(childHandler, sessionPosition, idInstance, userDataAvailable, containerInstance) {
    }

    public override void Prepare(PrepareEventArgs e) {
    }

    public override void EnableComponent(int childHandler) {
      Send(new SwitchValueEventArgs(childHandler > 0 ? SwitchEventType.Press : SwitchEventType.Press2)); // Touch up and down.
    }

    public override void Display(ValueEventArgs e) {  
    }
  }
}
