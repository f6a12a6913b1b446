/*
 * Sub-level for one event, named "E" plus its display index; for example index 2 and uid 17 give
 * "E2", with help "Commands for Event 2 (17)".
 */
using System;

using PRIRORA.CmdInterp;

namespace PRIRORA.EventManagement
{
    class PartitionTableEditorSerializer : CmdLevel
    {
        private readonly int uniqueId;

        internal PartitionTableEditorSerializer(int index, int uniqueId)
            : base(String.Format("E{0}", index), String.Format("Commands for Event {0} ({1})", index, uniqueId))
        {
            this.uniqueId = uniqueId;
            // Each of these five constructors registers its own command in this level, so the
            // instances need not be kept.
            new ConditionListEditorSerializer(this, uniqueId);
            new XmlFileAttributeEditorSerializer(this, uniqueId);
            new ToolboxEditorEditorSerializer(this, uniqueId);
            new DatabaseStackEditorSerializer(this, uniqueId);
            new MenuItemAttributeEditorSerializer(this, uniqueId);
        }
    }
}
