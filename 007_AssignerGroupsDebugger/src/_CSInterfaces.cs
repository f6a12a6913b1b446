/*
 * Declares three interfaces: the one-method action that FormManager and ProcessContext implement,
 * an event-raising service, and two read-only integer properties.
 */
using System;

namespace AssignerGroups.Debugger
{
    interface ActivityConverter
    {
        void BuildAssistant();
    }

    interface ReferenceService
    {
        event EventHandler previousCategory;

        bool ExitConfig();
        void EditPartition();
    }
    interface ToolboxTable
    {
        int ExtractControl { get; }
        int ReplaceAddin { get; }
    }
}
