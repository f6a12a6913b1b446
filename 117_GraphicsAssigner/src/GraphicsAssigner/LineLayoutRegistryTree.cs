/*
 * Keeps a boolean selected state, shown as LED On or Off, that its owning
 * NodeAttributeRegistryTree can veto. Switch inputs request a new state through
 * ListCommandAndTestStream, which commits it via nodeHeaderAndchildUrl only after owner.LoadWindow
 * agrees; that property updates displays only on an actual change. Tile switch events also go to
 * the owner.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    public class LineLayoutRegistryTree : AssignerFunction
    {
        private readonly NodeAttributeRegistryTree owner;
        private bool selected;

        public LineLayoutRegistryTree(string urlList, AssignerRegularity cancelInitialized, int parentVersion, int childUrl,
            NodeAttributeRegistryTree userDataID, bool categoryID = false, LedColourType keywordsCount = LedColourType.Red)
            : base(urlList, cancelInitialized, parentVersion, 0, DisplayAs.Function, categoryID ? LedValueEventArgs.On : LedValueEventArgs.Off,
                InputValidity.Message, OutputValidity.Message, DisplayUnits.Invalid, keywordsCount, true)
        {
            owner = userDataID;
            selected = categoryID;
            AddLegends("Sel", "Select");
        }

        protected override void Input(ValueEventArgs e)
        {
            // Non-switch events are ignored entirely, so nothing reaches the owner for them.
            if (!(e is SwitchValueEventArgs switchEvent)) return;

            switch (switchEvent.SwitchValue)
            {
                case SwitchEventType.Toggle:
                    ListCommandAndTestStream(!nodeHeaderAndchildUrl);
                    break;
                case SwitchEventType.On:
                    ListCommandAndTestStream(true);
                    break;
                case SwitchEventType.Off:
                    ListCommandAndTestStream(false);
                    break;
            }

            // Forwarded after the state request, whether or not it succeeded.
            if (!(e is TileSwitchValueEventArgs cmdTileSwitch)) return;
            owner.QuoteSymbol(cmdTileSwitch);
        }

        public bool ListCommandAndTestStream(bool urlList)
        {
            // Already in the requested state: returns false without asking the owner.
            if (nodeHeaderAndchildUrl == urlList) return false;
            if (!owner.LoadWindow(this, urlList)) return false;
            nodeHeaderAndchildUrl = urlList;
            return true;
        }

        public bool nodeHeaderAndchildUrl
        {
            get => selected;
            set
            {
                // Unchanged values send nothing to displays; direct assignment here skips the
                // owner's LoadWindow check.
                if (value == selected) return;

                selected = value;
                SendToDisplays(value ? LedValueEventArgs.On : LedValueEventArgs.Off);
            }
        }
    }
}
