/*
 * Defines the configurable user keys for the channel-view screens on the Bay3 feature node. It
 * first builds a control group with three controls for each of the 16 keys. It then builds a
 * soft-key function group for the same keys and hands it to the shared SlaveSoftKeyFunctionGroups
 * instance under SoftKeyGroupId.ChannelViewUserKeyFunctions.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.SoftKeys;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.AssignerConfig
{
  /// <summary>
  /// Assigner groups for the configurable user-key functions on ActiveDock control screens
  /// </summary>
  internal class ChannelViewUserKeyControlGroups : GroupBuilder
  {
    /// <summary>
    /// Both loops run from 1 to NumUserKeys inclusive, so changing this count changes the number of
    /// controls and soft keys together.
    /// </summary>
    private const int NumUserKeys = 16;

    #region Construction
    public ChannelViewUserKeyControlGroups() : base()
    {
    }
    #endregion

    #region Control Groups
    protected override void BuildControlGroups()
    {
      BuildUserKeysControlGroups();
    }
    #endregion

    #region Function Groups
    protected override void BuildFunctionGroups()
    {
      BuildUserKeyFunctionGroups();
    }
    #endregion

    #region Private Methods
    private void BuildUserKeysControlGroups()
    {
      // User-key defaults are stored in a single control group
      ControlGroup userKeysControlGroup = new ControlGroup("ChannelViewUserKeyControls", FeatureNode.Bay3, 0, 0);
      // Each key adds a switch, a display name and a display index control, 48 controls in all for
      // 16 keys.
      for (int userKeyIndex = 1; userKeyIndex <= NumUserKeys; userKeyIndex++)
      {
        userKeysControlGroup.AddControl(
          "ChannelViewUserKey.Switch", null, null, userKeyIndex);
        userKeysControlGroup.AddControl(
          "ChannelViewUserKey.DisplayName", null, null, userKeyIndex);
        userKeysControlGroup.AddControl(
          "ChannelViewUserKey.DisplayIndex", null, null, userKeyIndex);
      }
    }

    private void BuildUserKeyFunctionGroups()
    {
      // Create a cloneable function group.
      SoftKeyFunctionGroup userKeyFunctionGroup = new SoftKeyFunctionGroup(
        "ChannelViewUserKeyFunctions",
        FeatureNode.Bay3, 0, 0);

      for (int userKeyIndex = 1; userKeyIndex <= NumUserKeys; userKeyIndex++)
      {
        // The 1-based configuration index is mapped to the soft-key index. That soft-key index is
        // then used for the placeholder, the label and the display-name lookup below.
        int softKeyIndex = SoftKeyGroupIdUtils.GetSoftKeyIndexForConfigurationIndex(SoftKeyGroupId.ChannelViewUserKeyFunctions, userKeyIndex);

        userKeyFunctionGroup.AddPlaceholderFunction(softKeyIndex);
        userKeyFunctionGroup.AddSoftKeyLabelFunction(softKeyIndex);
        userKeyFunctionGroup.AddFunction(
          CommonFunctionStore.GetDisplayFunctionId(SoftKeyGroupIdUtils.GetDisplayNameForIndex(SoftKeyGroupId.ChannelViewUserKeyFunctions, softKeyIndex)));
      }

      // Add the user key functions to the shared clonable function Group
      SlaveSoftKeyFunctionGroups.TheInstance.AddSoftKeyFunctionGroups(
        SoftKeyGroupId.ChannelViewUserKeyFunctions,
        userKeyFunctionGroup);
    }
    #endregion
  }
}
