/*
 * Shows one file-browser entry as small buttons, reusing the prepare data its site hands over and
 * sending every input back to the site's select switch handling.
 */
namespace GraphicsAssigner
{
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;

    internal class FsEntryDisplayFunction : AssignerFunction
    {
        public FsEntryDisplayFunction(FunctionId functionId, FsEntryConfigSite site)
            : base (functionId, DisplayAs.SmallButtons, null,
                    InputValidity.External, OutputValidity.External,
                    DisplayUnits.Displays, LedColourType.NoLed, true
                    )
        {
            configSite = site;
        }


        public void ConfigurePrepare(PrepareEventArgs args)
        {
            // The arguments are cloned and stored before PrepareAgain runs, so that
            // CollatePrepareData can return them.
            prepareArgs = args.Clone() as PrepareEventArgs;

            PrepareAgain ();
        }  // ConfigurePrepare()


        protected override void CollatePrepareData()
        {
            // Until ConfigurePrepare has run, the base class's own prepare data is used.
            if (prepareArgs == null)
            {
                base.CollatePrepareData ();
                return;
            }

            PrepareData = prepareArgs;
        }  // CollatePrepareData()


        protected override void Input(ValueEventArgs e)
        {
            configSite.SelectSwitch (e);
        }

        private readonly FsEntryConfigSite configSite;
        private PrepareEventArgs prepareArgs;
    }
}
