/*
 * Shows a text value made by inserting a path reference into the format string given to the
 * constructor. When a nonzero map regularity is given, the number comes from the path number map
 * viewer and the instance listens for map changes. Otherwise the raw number is shown once and
 * never refreshed. OnMapChanged ignores other regularities, looks the number up again and resends
 * only when it differs.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.PathNumberMapViewer;

namespace GraphicsAssigner
{
    public class AddinDictionary : AssignerFunction
    {
        /// <summary>
        /// One static legend array is shared by every instance.
        /// </summary>
        private static readonly string[] legends = { "IFDF" };

        private string format;
        private AssignerRegularity mapRegularity;
        private int pathNumber;

        public AddinDictionary(string nextPropStore, AssignerRegularity syncObjectCache, int activeManager,
            int wrapperDisposed, string firstName, AssignerRegularity filterInitialized, LedColourType timerInstance = 0)
            : base(nextPropStore, syncObjectCache, activeManager, wrapperDisposed,
                 DisplayAs.Text, null, InputValidity.AnyMessage, OutputValidity.AnyMessage, 
                  DisplayUnits.Text, timerInstance)
        {
            AddLegends(legends);

            this.format = firstName;
            mapRegularity = filterInitialized;
            pathNumber = wrapperDisposed;
            // With a zero regularity the number is shown as passed and no MapChanged handler is
            // attached, so the display never changes afterwards.
            if (filterInitialized != 0)
            {
                pathNumber = PathNumMapViewer.TheViewer.GetDisplayNumber(filterInitialized, wrapperDisposed);
                PathNumMapViewer.TheViewer.MapChanged += OnMapChanged;
            }

            // A path number of -1 is shown as "-". For example, a format of "Path {0}" with number
            // 7 gives "Path 7". A malformed format makes string.Format throw here, inside the
            // constructor.
            var reference = pathNumber == -1 ? "-" : pathNumber.ToString();
            var value = string.Format(firstName, reference);
            SendToDisplays(new TextValueEventArgs(value));
        }

        private void OnMapChanged(object sender, AssignerRegularityEventArgs args)
        {
            if (args.Regularity != mapRegularity)
                return;

            // This lookup uses the base Index, not the number passed to the constructor.
            var newPathNumber = PathNumMapViewer.TheViewer.GetDisplayNumber(mapRegularity, Index);

            //  nothing changed
            if (newPathNumber == pathNumber) return;

            //  update our display
            {
                pathNumber = newPathNumber;

                var reference = pathNumber == -1 ? "-" : pathNumber.ToString();
                var value = string.Format(format, reference);
                SendToDisplays(new TextValueEventArgs(value));
            }
        }

        /// <summary>
        /// Input is ignored because this function only drives displays.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
