using System.Collections.Generic;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
   /// <summary>
   ///    Associate messages with IDs and assign these to logs.
   /// </summary>
   /// <typeparam name="TLog">
   ///    The type of log IDs.
   /// </typeparam>
   /// <typeparam name="TMessage">
   ///    The type of the messages.
   /// </typeparam>
   public sealed class LogMessageMap<TLog, TMessage> where TMessage : RegistryLayoutAspectToken
   {
      /// <summary>
      /// A log's inner map is created on first Assign and removed as a whole by Unassign(log);
      /// removing its last message leaves an empty map, so ContainsLog stays true.
      /// </summary>
      private readonly Dictionary<TLog, MessageMap<TMessage>> logs = new Dictionary<TLog, MessageMap<TMessage>>();

      /// <summary>
      ///    Checks if a log exists.
      /// </summary>
      /// <param name="log">
      ///    The log to look for.
      /// </param>
      /// <returns>
      ///    Whether the log exists.
      /// </returns>
      public bool ContainsLog(TLog log) { return logs.ContainsKey(log); }

      /// <summary>
      ///    Creates a copy of all messages in a given log.
      /// </summary>
      /// <param name="log">
      ///    The log to find.
      /// </param>
      /// <returns>
      ///    The dictionary that maps all message IDs to copies of their messages,
      ///    or <see langword="null" /> if the log doesn't exist.
      /// </returns>
      public Dictionary<int, TMessage> Lookup(TLog log) { return !logs.ContainsKey(log) ? null : logs[log].Snapshot; }

      /// <summary>
      ///    Performs a lookup of the matching message.
      /// </summary>
      /// <param name="log">
      ///    The log to find.
      /// </param>
      /// <param name="id">
      ///    The ID to look for.
      /// </param>
      /// <returns>
      ///    The message.
      /// </returns>
      public TMessage Lookup(TLog log, int id)
      {
         // A missing log or ID yields default(TMessage) rather than throwing, so callers cannot
         // tell an absent entry from a stored null.
         if (!logs.ContainsKey(log))
            return default(TMessage);

         MessageMap<TMessage> map = logs[log];
         if (!map.Contains(id))
            return default(TMessage);

         // Returns the stored instance itself, not a deep copy as the Snapshot-based Lookup(log)
         // does.
         return map[id];
      }

      /// <summary>
      ///    Assigns a given message to a log.
      /// </summary>
      /// <param name="log">
      ///    The log to assign the
      ///    <paramref
      ///       name="message" />
      ///    to.
      /// </param>
      /// <param name="id">
      ///    The ID to associate.
      /// </param>
      /// <param name="message">
      ///    The message to register.
      /// </param>
      public void Assign(TLog log, int id, TMessage message)
      {
         MessageMap<TMessage> map;
         // Assign creates the log on demand, so callers never need to prepare a log first.
         if (!logs.ContainsKey(log))
         {
            map = new MessageMap<TMessage>();
            logs.Add(log, map);
         }
         else
            map = logs[log];

         // The indexer is used instead of Add, so assigning an existing ID replaces its message
         // instead of throwing.
         map[id] = message;
      }

      /// <summary>
      ///    Unassociates all messages in a given log.
      /// </summary>
      /// <param name="log">
      ///    The log to unassociate all items in.
      /// </param>
      public void Unassign(TLog log) { logs.Remove(log); }

      /// <summary>
      ///    Unassociates a given ID's message in a given log.
      /// </summary>
      /// <param name="log">
      ///    The log to unassociate the
      ///    <paramref
      ///       name="id" />
      ///    in.
      /// </param>
      /// <param name="id">
      ///    The ID of the message to unassociate.
      /// </param>
      public void Unassign(TLog log, int id) {
         // Unassigning from an unknown log or an unknown ID is a silent no-op.
         if (!logs.ContainsKey(log))
            return;

         logs[log].Remove(id);
      }
   }
}
