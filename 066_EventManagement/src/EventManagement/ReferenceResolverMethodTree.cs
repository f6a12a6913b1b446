/*
 * Command that renames an Event: it requires one mandatory Name value, passes it with the event
 * identifier held by the base to CopyLine on the EventManager singleton, and echoes both values
 * with the name in quotes.
 */
using PRIRORA.CmdInterp;
using PRIRORA.EventManagement;
using PRIRORA.UtilsLib;
using System;

namespace EventManagement
{
    /// <summary>
    /// Method tree for renaming an Event
    /// </summary>
    internal class ReferenceResolverMethodTree : TextFileSettingsMethodTree
    {
        private const string Name = "RENameevent";

        private const string Description = "Rename Event in the EventManager.";

        private const string ValueName = "Name";

        private const string ValueDescription = "Name of new Event";

        internal ReferenceResolverMethodTree(CmdLevel outputCollection, int childWrapper) : base(outputCollection, childWrapper, Name, Description, new Argument[] { new MandatoryArgument(ValueName, ValueDescription) })
        {
        }

        protected override void OrderToolbar(UserArgumentValues arguments)
        {
            // The value is read under the same ValueName used to declare the mandatory argument,
            // so the two must stay in step.
            arguments.GetValueForArgument(ValueName, out string eventName);

            Singleton<EventManager>.Instance.CopyLine(this.outputCollection, eventName);

            Console.WriteLine("Event {0} renamed to \"{1}\".", this.outputCollection, eventName);
        }
    }
}
