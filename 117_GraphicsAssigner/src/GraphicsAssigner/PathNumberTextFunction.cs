/*
 * Shows a path's display number as text. SetPath stores a regularity and regular and looks up the
 * number in the shared PathNumMapViewer, and the viewer's MapChanged event triggers the same
 * lookup when it concerns the stored regularity. New text is sent only when the number differs
 * from the last one: the number is formatted with the given format, or emptyText is sent when the
 * lookup gives -1.
 */
using System;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.RalneRen;
using PRIRORA.RalneRen.PathNumberMapViewer;
using PRIRORA.UtilsLib;
using Project;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.Severity;

namespace GraphicsAssigner
{
	public class PathNumberTextFunction : AssignerFunction
	{
		public PathNumberTextFunction(string name, string format, string emptyText) : base(name, AssignerRegularity.All, 0, 0, DisplayAs.AlphaText, new TextValueEventArgs(emptyText), InputValidity.Any, OutputValidity.Both, DisplayUnits.Absolute, LedColourType.IndicatorPalette, true)
		{
			this.format = format;
            this.emptyText = emptyText;

            PathNumMapViewer.TheViewer.MapChanged += new EventHandler<AssignerRegularityEventArgs>(OnMapChanged);
		}

        /// <summary>
        /// Incoming values are ignored; the function is driven only by SetPath and map changes.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
        }

        public void SetPath(AssignerRegularity regularity, int regular)
        {
            this.regularity = regularity;
            this.regular = regular;

            UpdateDisplay();
        }

        private void OnMapChanged(object sender, AssignerRegularityEventArgs e)
        {
            if (e.Regularity == regularity)
            {
                UpdateDisplay();
            }
        }

        private void UpdateDisplay()
        {
            int num = PathNumMapViewer.TheViewer.GetDisplayNumber(regularity, regular);

            if (displayNumber == num)
            {
                return;
            }

            displayNumber = num;

            // For example, format "{0}" turns 12 into "12", while -1 shows emptyText such as "-".
            SendToDisplays(displayNumber != -1 ? new TextValueEventArgs(string.Format(format, displayNumber)) : new TextValueEventArgs(emptyText));
        }

        private readonly string format;

        private readonly string emptyText;

        private AssignerRegularity regularity;

        private int regular;

        /// <summary>
        /// Starts at -1, matching the emptyText default, so an initial -1 lookup sends nothing.
        /// </summary>
        private int displayNumber = -1;
	}
}
