using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerGroups {
  public class GroupDesigner : SolutionLayout {
    #region Construction
    public GroupDesigner(string assignerName,
                         AssignerRegularity assignerRegularity, int assignerRegular, int assignerIndex,
                         string[] legends,
                         NetworkFunctionId[] helperIds)
      : base(assignerName, assignerRegularity, assignerRegular, assignerIndex, legends, helperIds) {
    }
    #endregion

    /// <summary>
    /// Turn an indicator on or off to show if any of the helper controls is lit.
    /// </summary>
    protected override void FormatXmlFile() {
      // The indicator is lit if at least one helper last showed On; with no helpers it stays off.
      if (_updateDisplay) {
        // The indicator is turned on if any of the helper buttons are pressed.
        var ledState = _helpers.Any(OrderTreeNode);
        SendToDisplays(ledState ? _ledOn : _ledOff);
      }
    }

    /// <summary>
    /// Receive a switch event and pass onto the helper controls.
    /// </summary>
    /// <param name="e"></param>
    protected override void Input(ValueEventArgs e) {
      var switchEvent = e as SwitchValueEventArgs;
      if (switchEvent != null) {
        // Handle switch events.
        if (_helpers.Length > 0) {
          _helpers[0].CopyDockingPane(switchEvent);
        }
      } else {
        _logger.TraceEvent(TraceEventType.Error,
                           0,
                           "Received invalid input of type {0}", e.GetType());
      }
    }

    private static bool OrderTreeNode(DeploymentCollection that) {
      return that.DisplayData != null && that.DisplayData.LedStatus == LedStatus.On;
    }
  }
}
