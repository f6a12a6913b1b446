/*
 * String control bound to one slot of a ToolboxEditor, registering itself at its index on
 * construction and forwarding each string value to the owner under that index.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AudioServer.ProductionAutomation;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    class TextFile : ActionQueue
    {       
        private readonly int index;
        private readonly ToolboxEditor owner;
        

        public TextFile(ToolboxEditor owner, int index, ControlId id)
            : base(id)
        {
            this.owner = owner;
            this.index = index;
            owner.ConnectPath(index, this);
        }

        protected override void DisposeEditor(string value)
        {
            owner.ExtractControl(index, value);
        }
        
    }
}
