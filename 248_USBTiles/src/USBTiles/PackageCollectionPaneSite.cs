/*
 * Maps an integer input to a switch event, sending Press for values above zero and Press2 for zero
 * or negative values; Prepare and Display are empty, so incoming values and preparation leave it
 * unchanged.
 */
using PRIRORA.NetworkTypes;

namespace USBTiles {
  public class PackageCollectionPaneSite : ImageInfoPaneSite {
    public PackageCollectionPaneSite(string childHandler, AssignerRegularity sessionPosition, int idInstance, int userDataAvailable, SolutionPaneSite containerInstance)
      : base(childHandler, sessionPosition, idInstance, userDataAvailable, containerInstance) {      
    }
    public override void Prepare(PrepareEventArgs e) {
    }

    public override void EnableComponent(int childHandler) {
      if (childHandler > 0) {
        Send(new SwitchValueEventArgs(SwitchEventType.Press));
      }
      else {
        Send(new SwitchValueEventArgs(SwitchEventType.Press2));
      }
    }

    public override void Display(ValueEventArgs e) {
    }
  }
}
