/*
 * Makes a step-driven control act as a switch. Each positive step sends PrePress and then Press,
 * and a zero or negative step sends Release; Prepare and Display do nothing.
 */
namespace USBTiles
{
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    public class StubTableServerLayout : TreeNodeFactoryServerLayout
    {
        public StubTableServerLayout(string nextPropStore, PRIRORA.NetworkTypes.AssignerRegularity syncObjectCache, int activeManager, int wrapperDisposed, AddinQueueServerLayout firstName)
            : base(nextPropStore, syncObjectCache, activeManager, wrapperDisposed, firstName)
        { }

        #region overrides
        public override void Prepare(PrepareEventArgs e)
        {
        }

        public override void PrintWindow(int nextPropStore)
        {
            // Zero counts as a release, so a step of 0 sends Release, not Press.
            if (nextPropStore > 0)
            {
                base.Send(SwitchValueEventArgs.PrePress);
                base.Send(SwitchValueEventArgs.Press);
            }
            else
            {
                base.Send(SwitchValueEventArgs.Release);
            }
        }

        public override void Display(ValueEventArgs e)
        {
        }
        #endregion
    }
}
