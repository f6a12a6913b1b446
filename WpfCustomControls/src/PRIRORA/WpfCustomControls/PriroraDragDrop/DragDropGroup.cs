using System.Collections.Generic;

namespace PRIRORA.WpfCustomControls.PriroraDragDrop
{
    /// <summary>
    /// What a drag-drop group lets its elements do: the default allows moving and copying.
    /// </summary>
    public enum DragDropGroupMode
    {
        MoveOrCopy,
        MoveOnly,
        DropOnly
    }

    /// <summary>
    /// A named group that drag sources and drop targets share; a group made from other groups
    /// (the layer manager's bin) takes what is dragged from any of them.
    /// </summary>
    public class DragDropGroup
    {
        public DragDropGroup(params DragDropGroup[] groups)
        {
            Groups = new List<DragDropGroup>(groups);
        }

        public string Name { get; set; }

        public DragDropGroupMode Mode { get; set; }

        public IReadOnlyList<DragDropGroup> Groups { get; private set; }
    }
}
