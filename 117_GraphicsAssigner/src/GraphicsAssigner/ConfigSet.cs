using System;
using PRIRORA.RalneRen;
using PRIRORA.RalneRen.PathNumberMapViewer;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
	/// <summary>
	/// Provides a simple, non input-accepting name for function connections that
	/// is connectable also for display paths that are of another regularity as
	/// the currently shown one.
	/// </summary>
	public class ConfigSet: AssignerFunction
	{
		/// <summary>
		/// Creates a new ConfigSet.
		/// </summary>
		/// <param name="name">Name of the function.</param>
		/// <param name="regularity">Regularity of the function.</param>
		/// <param name="regular">Regular of the function.</param>
		/// <param name="index">Display number of function.</param>
		/// <param name="nameFormat">Format of the displayed name; {0} is replaced by the path number.</param>
		/// <param name="watchedRegularity">Regularity whose path number is displayed.</param>
		/// <param name="colour">Colour of the displays.</param>
		public ConfigSet(string name, AssignerRegularity regularity, int regular, int index, string nameFormat, AssignerRegularity watchedRegularity, LedColourType colour = LedColourType.Unknown)
			: base(name, regularity, regular, index, DisplayAs.DisplayName, null, InputValidity.Digits, OutputValidity.Digits, DisplayUnits.None, colour, true)
		{
			this.nameFormat = nameFormat;
			this.watchedRegularity = watchedRegularity;
			// Without a watched regularity the index itself is shown as the path number.
			pathNumber = index;
			// if a regularity has been specified, retrieve its display path number.
			if (watchedRegularity != default(AssignerRegularity))
			{
				// GetDisplayNumber returns -1 when the index has no display, and that is shown as
				// "-".
				pathNumber = PathNumMapViewer.TheViewer.GetDisplayNumber(watchedRegularity, index);
				// and subscribe to any refreshes of the path - display number maps.
				PathNumMapViewer.TheViewer.MapChanged += OnMapChanged;
			}

			// assemble the name
			string pathText = pathNumber == -1 ? "-" : pathNumber.ToString();
			// nameFormat must contain {0}; a malformed format makes String.Format throw.
			string text = String.Format(nameFormat, pathText);
			// Because our name does change after a change of regularity, add the name to
			// the frame stack so that the "LastX()" functions return the previous value
			AddLegend(text);
			// Display the new name.
			SendToDisplays(new TextValueEventArgs(text));
		}

		/// <summary>
		/// Refresh, if appropriate, the function value with the current value. An appropriate situation is when the
		/// path number map of the watched regularity has changed and with it our path number.
		/// </summary>
		/// <param name="sender">Parameter not used.</param>
		/// <param name="e">The change event arguments, holding the regularity whose map has changed.</param>
		private void OnMapChanged(object sender, AssignerRegularityEventArgs e)
		{
			// Only the watched regularity's maps matter; others are ignored.
			if (e.Regularity == watchedRegularity)
			{
				// recalculate our plain path number
				int newPathNumber = PathNumMapViewer.TheViewer.GetDisplayNumber(watchedRegularity, Index);
				// if it is different, recalculate and distribute our function value
				if (newPathNumber != pathNumber)
				{
					pathNumber = newPathNumber;
					string pathText = pathNumber == -1 ? "-" : pathNumber.ToString();
					string text = String.Format(nameFormat, pathText);
					// The legend at position 0 is replaced rather than added, so repeated map
					// changes do not grow the stack.
					ReplaceLegend(text, 0);
					SendToDisplays(new TextValueEventArgs(text));
				}
			}
		}

		/// <summary>
		/// Won't accept any inputs, hence this function is empty.
		/// </summary>
		/// <param name="e">Input, ignored.</param>
		protected override void Input(ValueEventArgs e){}

		/// <summary>
		/// Name with all the parameters: the one where the display path number values would normally go reserved for our plain
		/// path number and with our own regularity put in.
		/// </summary>
		private readonly string nameFormat;

		/// <summary>
		/// If there is a path change of an assigner with this regularity, update out own value.
		/// </summary>
		private readonly AssignerRegularity watchedRegularity;

		/// <summary>
		/// The value output by the function, hence our own (plain) path number.
		/// </summary>
		private int pathNumber;
	}
}
