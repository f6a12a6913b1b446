/*
 * Registers a command named DELeteevent on the given level; its handler passes the event id given
 * at construction to EventManager.Instance.LoadContext and then prints a confirmation naming that
 * id.
 */
using System;
using PRIRORA.EventManagement;
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;

namespace EventManagement
{
  internal class DeleteEventCmd : EventCmd
  {
    private const string DELETE_EVENT = "DELeteevent";
    private const string DELETE_EVENT_DESC = "Delete Event from the EventManager.";

    internal DeleteEventCmd(CmdLevel cmdL, int eventId)
      : base(cmdL, eventId, DELETE_EVENT, DELETE_EVENT_DESC)
    {
    }

    protected override void Execute(UserArgumentValues args)
    {
      EventManager.Instance.LoadContext(routingId);
      Console.WriteLine("Event {0} deleted.", routingId);
    }
  }
}
