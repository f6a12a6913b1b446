/*
 * Numeric control bound to one slot of an OptionsTable: it registers itself with the owner at that
 * index on construction, and each number it pushes is forwarded to the owner under the same index.
 */
using PRIRORA.AudioServer.ProductionAutomation;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    class FormContext : TreeNodeEventArgs
    {       
        private readonly int index;
        private readonly OptionsTable owner;
        

        public FormContext(OptionsTable owner, int index, ControlId id, double defaultValue)
            : base(id, defaultValue)
        {
            this.owner = owner;
            this.index = index;
            owner.ConnectPath(index, this);
        }

        protected override void ToggleView(double value)
        {
            owner.ExtractControl(index, value);
        }
        
    }
}
