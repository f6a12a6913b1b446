using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.PathNumberMapViewer;
using PRIRORA.AssignerLib;

namespace GraphicsAssigner
{
    public class ActionManager : AssignerFunction
    {
        /// <summary>
        /// Last displayed path number
        /// </summary>
        private int lastDisplayNumber = -1;

        /// <summary>
        /// Major message from controller
        /// </summary>
        private AssignerRegularity regularity;

        /// <summary>
        /// Minor (path) message from controller
        /// </summary>
        private int regular;

        /// <summary>
        /// Button constructor
        /// </summary>
        public ActionManager(string queryID, string activeFont, string sessionCache)
            : base(queryID, AssignerRegularity.Master, 0, 0, DisplayAs.EvenOddButton, new TextValueEventArgs(sessionCache), InputValidity.FromLedValues, OutputValidity.NonZero, DisplayUnits.None, LedColourType.Green, true)
        {
            numberFormat = activeFont;
            blankText = sessionCache;

            // Recalculates when the path number map changes, because the same path may get a new
            // display number.
            PathNumMapViewer.TheViewer.MapChanged += OnMapChanged;
        }

        // string to format with numeric path designation
        private readonly string numberFormat;
        // string to use when path designation is blank
        private readonly string blankText;


        /// <summary>
        /// No input is processed
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            // function does not have any internal inputs
        }

        /// <summary>
        /// Called from the UI Control to supply major and minor number
        /// </summary>
        public void ExtractClient(AssignerRegularity queryID, int activeFont)
        {
            regularity = queryID;
            regular = activeFont;
            // attempt to generate output
            Publish();

        }

        /// <summary>
        /// Mapping viewer changed callback
        /// Checks the changed regularity to make sure it applies to these displays
        /// </summary>
        /// <param name="sender">Viewer opaque</param>
        /// <param name="e">Event args which hold the changed regularity</param>
        private void OnMapChanged(object sender, AssignerRegularityEventArgs e)
        {
            // Map changes for other mixers cannot affect this path's number.
            if (e.Regularity == regularity)
            {
                Publish();
            }
        }

        /// <summary>
        /// Publishes text-based output to follower displays
        /// </summary>
        private void Publish()
        {
            // attempt to look up existing path
            int regularIndex = PathNumMapViewer.TheViewer.GetDisplayNumber(regularity, regular);
            // Unchanged numbers are not resent, including repeated failed lookups.
            if (lastDisplayNumber == regularIndex)
            {
                return;
            }

            lastDisplayNumber = regularIndex;
            // send new name
            SendToDisplays(lastDisplayNumber != -1 ? new TextValueEventArgs(string.Format(numberFormat, lastDisplayNumber)) : new TextValueEventArgs(blankText));
        }
    }
}
