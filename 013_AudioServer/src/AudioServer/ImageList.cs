/*
 * Shows the labels of the current format's components on displays and ignores all input.
 * UpdateNetwork reads the converter's IncreaseSolution format and sends its component labels, or
 * an empty list when there is no format. The constructor sends the labels once; later changes
 * reach the displays only when UpdateNetwork is called again.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	class ImageList : AssignerFunction
	{
		private static readonly string[] legends = { "Lbl", "Slave Labels" };
		/// <summary>
		/// A single shared empty list, sent whenever the converter has no format.
		/// </summary>
		private static readonly List<string> emptyLabels = new List<string>();
		private readonly PackageConverter packageConverter;

		public ImageList(string name, AssignerRegularity regularity, int regular,
			int index, PackageConverter converter)
			: base(name, regularity, regular, index, DisplayAs.OscName,
				null, InputValidity.OutOfRange, OutputValidity.RangeIsValid, DisplayUnits.None, LedColourType.Static)

		{
			AddLegends(legends);
			packageConverter = converter;
			UpdateNetwork();
		}

		/// <summary>
		/// Left empty so that input from control surfaces has no effect on this display-only
		/// function.
		/// </summary>
		protected override void Input(ValueEventArgs e)
		{
		}

		public void UpdateNetwork()
		{
            Format format = packageConverter.IncreaseSolution;
			List<string> results = (format != null
				? format.FormatComponents.Select(component => component.Label).ToList()
				: emptyLabels);

			SendToDisplays(new StringListValueEventArgs(results));
		}
	}
}
