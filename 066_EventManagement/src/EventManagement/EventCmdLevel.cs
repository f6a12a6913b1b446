/*
 * Builds the command level for one event, named "E" plus the routing id: routing id 3 with
 * instance 7 gives "E3", described as "Commands for Event 3 (7)". Its sub-command objects receive
 * this level and the instance id and are not stored; DeleteEventCmd adds its command to the level
 * from its base constructor.
 */
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;

namespace EventManagement
{
  internal class EventCmdLevel : CmdLevel
  {
    #region Private Fields

    private readonly int routingId;

    #endregion Private Fields

    #region Internal Constructors

    internal EventCmdLevel(int routingId, int instanceId)
      : base(string.Format("E{0}", routingId), string.Format("Commands for Event {0} ({1})", routingId, instanceId))
    {
      this.routingId = instanceId;

      // Add sub-commands
      new WindowDictionaryOutlineAttribute(this, instanceId);

      // Add the delete event command, used to stop the event.
      new DeleteEventCmd(this, instanceId);

      new CommandDesignerOutlineAttribute(this, instanceId);

      new ConditionCollectionOutlineAttribute(this, instanceId);

      new MenuDesignerOutlineAttribute(this, instanceId);
    }

    #endregion Internal Constructors
  }
}
