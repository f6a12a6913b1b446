/*
 * Boolean control bound to one slot of a BitmapSite: the constructor registers it with the owner
 * at its index, and each value shown is forwarded to the owner with that index.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.ProductionAutomation;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    class PageStream : IconList
    {       
        private readonly int index;
        private readonly BitmapSite owner;
        

        public PageStream(BitmapSite owner, int index, ControlId id, bool alwaysApply = false)
            : base(id, alwaysApply)
        {
            this.owner = owner;
            this.index = index;
            owner.ConnectPath(index, this);
        }

        protected override void ShowView(bool value)
        {
            owner.ExtractControl(index, value);
        }
        
    }
}
