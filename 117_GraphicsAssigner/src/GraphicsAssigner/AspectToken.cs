/*
 * Shows one or two fixed legend strings as a string-list display. The value is set at construction
 * and input is ignored.
 */
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
	public class AspectToken :
        AssignerFunction
    {
        #region Constructors

        /// <summary>
        /// Packs the name, regularity, regular and index into a FunctionId and hands it to the
        /// other constructor.
        /// </summary>
        public AspectToken(string name, AssignerRegularity regularity,
			int regular, int index, string legend, string secondLegend = null,
			LedColourType baseColour = LedColourType.NoLed)
			: this(new FunctionId(name, regularity, regular, index),
                legend, secondLegend, baseColour)
        { }

		/// <summary>
		/// A null secondLegend gives a one-item list with only legend. Otherwise the list holds
		/// both legends in that order.
		/// </summary>
		public AspectToken(FunctionId functionId, string legend, string secondLegend = null, LedColourType baseColour = LedColourType.NoLed)
			: base(functionId, DisplayAs.StringListDisplay,
                new StringListValueEventArgs(
                    secondLegend == null ? new List<string> { legend } : new List<string> { legend, secondLegend }),
                    InputValidity.NotValid, OutputValidity.Valid, DisplayUnits.NoUnits, baseColour, true)
        {
            AddLegend("DispLgnd");
        }

        #endregion

        protected override void Input(ValueEventArgs e)
        {

        }
    }

}
