/*
 * Provides two base classes for event commands. Each constructor stores the event id and at once
 * registers a Cmd on the given command level, with the subclass's Execute override as the handler,
 * so creating an instance is enough to add the command. SynchronizedEventCmd also keeps a second
 * event id.
 */
using PRIRORA.EventManagement;
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;

namespace EventManagement
{
  internal abstract class EventCmd
  {
    protected readonly int routingId;
    protected abstract void Execute(UserArgumentValues args);

    protected EventCmd(CmdLevel cmdL, int eventId, string command, string description, params Argument[] arguments)
    {
      this.routingId = eventId;
      cmdL.AddCmd(new Cmd(command, description, Execute, arguments));
    }
  }

  internal abstract class SynchronizedEventCmd
  {
    protected readonly int synchronizedRoutingId;
    protected readonly int routingId;

    protected abstract void Execute(UserArgumentValues args);

    protected SynchronizedEventCmd(CmdLevel cmdL, int eventId, int synchronizedEventId, string command, string description, params Argument[] arguments)
    {
      this.routingId = eventId;
      this.synchronizedRoutingId = synchronizedEventId;
      cmdL.AddCmd(new Cmd(command, description, Execute, arguments));
    }
  }
}
