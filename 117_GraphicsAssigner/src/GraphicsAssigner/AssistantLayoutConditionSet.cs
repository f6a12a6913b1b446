/*
 * Keeps a copy of the prepare data handed in by the owning switch and asks to be prepared again,
 * so that copy replaces the base prepare data. Switch input received here is forwarded unchanged
 * to the owner's ResolveSymbol.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    // Display side of a select switch: takes its prepare data from the owning switch
    // and passes input back to it
    internal class AssistantLayoutConditionSet : AssignerFunction
    {
        private readonly PathLoaderConditionSet _owner;
        private PrepareEventArgs _prepareData;

        public AssistantLayoutConditionSet(FunctionId id, PathLoaderConditionSet owner)
            : base(id, DisplayAs.TextCompletekpi, null,
                InputValidity.Assignment, OutputValidity.Display)
        {
            _owner = owner;
        }

        public void CloneWindow(PrepareEventArgs prepareArgs)
        {
            // A clone is stored rather than the caller's object, so later changes by the caller do
            // not reach this display.
            _prepareData = prepareArgs.Clone() as PrepareEventArgs;
            PrepareAgain();
        }

        protected override void CollatePrepareData()
        {
            // The base prepare data applies until CloneWindow has run, and also if the clone was
            // not a PrepareEventArgs.
            if (_prepareData == null)
            {
                base.CollatePrepareData();
                return;
            }
            PrepareData = _prepareData;
        }

        protected override void Input(ValueEventArgs e)
        {
            _owner.ResolveSymbol(e);
        }
    }
}
