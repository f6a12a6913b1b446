/*
 * Shows a path's display number as text. ConnectAssembly stores a path, given as a regularity and
 * a regular index, and refreshes the text. The text also refreshes whenever PathNumMapViewer
 * reports a map change for that same regularity. UpdateDisplay looks up the display number and
 * sends nothing if it has not changed. Otherwise it sends the number through numberFormat, or
 * emptyText when the lookup returns -1.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.PathNumberMapViewer;

namespace GraphicsAssigner
{
    public class ActionAttributeServerLayout : AssignerFunction
    {
        private readonly string numberFormat;
        private readonly string emptyText;

        private AssignerRegularity regularity;
        private int regular;
        /// <summary>
        /// Starts at -1 to match the initial noPathText value given to the base, so a first lookup
        /// that also returns -1 sends nothing.
        /// </summary>
        private int displayNumber = -1;

        public ActionAttributeServerLayout(string name,
          string format, string noPathText)
          : base(name, AssignerRegularity.Regular, 0, 0,
                 DisplayAs.Text, new TextValueEventArgs(noPathText))
        {
            numberFormat = format;
            emptyText = noPathText;
            PathNumMapViewer.TheViewer.MapChanged += OnMapChanged;
        }

        protected override void Input(ValueEventArgs e)
        {
        }

        public void ConnectAssembly(AssignerRegularity pathRegularity, int pathRegular)
        {
            regularity = pathRegularity;
            regular = pathRegular;
            UpdateDisplay();
        }

        private void OnMapChanged(object sender,
          AssignerRegularityEventArgs args)
        {
            if (args.Regularity == regularity)
            {
                UpdateDisplay();
            }
        }

        /// <summary>
        /// Updates the text display based on the source regularity and path number.
        /// </summary>
        private void UpdateDisplay()
        {
            int number = PathNumMapViewer.TheViewer.GetDisplayNumber(regularity, regular);
            // For example, if the lookup returns 5, "{0}" gives "5" and "{0:000}" gives "005".
            if (displayNumber == number)
            {
                return;
            }
            displayNumber = number;
            SendToDisplays(displayNumber != -1
                ? new TextValueEventArgs(string.Format(numberFormat, displayNumber))
                : new TextValueEventArgs(emptyText));
        }
    }
}
