/*
 * Builds the root command level from fixed commands plus a Refresh command. Refresh rebuilds one
 * child level for each event instance listed by EventManager.Instance.NavigateStream. _eventLevels
 * remembers the children it added so the next refresh can remove them.
 */
using System.Collections.Generic;
using PRIRORA.EventManagement;
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;

namespace EventManagement
{
  internal class EventRootCmdLevel : CmdLevel
  {
    public const string RefreshName = "Refresh";
    private List<CmdLevel> _eventLevels = new List<CmdLevel>();

    internal EventRootCmdLevel(string name, string desc)
      : base(name, desc)
    {
      // Add Event Commands
      AddCmd(new PluginQueueOutlineAttribute().CopyBuilder());
      AddCmd(new ComponentTokenOutlineAttribute().ShowNetwork());

      AddCmd(new Cmd(RefreshName, "Refresh commands at this level", RefreshEventLevels));
    }

    private void RefreshEventLevels()
    {
      // Removing the levels added by the previous refresh first keeps repeated Refresh calls from
      // stacking duplicate event levels.
      _eventLevels.ForEach(level => RemoveCmd(level));
      _eventLevels.Clear();

      var ids = EventManager.Instance.NavigateStream;
      foreach (int instanceId in ids)
      {
        int? effectId = EventManager.Instance.HideTreeNode(instanceId);
        // Instances for which HideTreeNode returns null get no level; an instance 7 mapped to 3
        // yields a level named "E3".
        if (effectId != null)
        {
          var eventRoot = new EventCmdLevel(effectId.Value, instanceId);
          AddCmd(eventRoot);
          _eventLevels.Add(eventRoot);
        }
      }
    }
  }
}
