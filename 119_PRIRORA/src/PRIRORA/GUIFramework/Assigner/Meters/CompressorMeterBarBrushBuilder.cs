/*
 * Builds the compressor meter's bar brush from two dB break points, always in vertical
 * orientation, and raises BarBrushChanged after each rebuild.
 */
using System;
using System.Windows.Controls;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes.Enums.Displays;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
	public class CompressorMeterBarBrushBuilder : MeterBarBrushBuilder
	{
		#region fields

		private double m_warningFillBreakPoint;
		private double m_cautionFillBreakPoint;

		#endregion

		#region events

		public event EventHandler BarBrushChanged;

		#endregion

		#region construction

		public CompressorMeterBarBrushBuilder(MeterDisplayType type)
			: base(type, Orientation.Vertical)
		{
			
		}

		#endregion

		#region setters

		/// <summary>
		/// Converts both dB limits to fill positions on this display type's scale, rebuilds the
		/// brush and only then notifies listeners, so subscribers see the new brush.
		/// </summary>
		public void SetBreakPoints(double warningDb, double cautionDb)
		{
			m_warningFillBreakPoint = MeterTableScale.GetMeterFill(warningDb, m_meterDisplayType);
			m_cautionFillBreakPoint = MeterTableScale.GetMeterFill(cautionDb, m_meterDisplayType);

			UpdateBrush();
			CallBrushChanged();
		}
		
		#endregion

		#region utilities

		protected override void UpdateBrush()
		{
			CreateBrushFromBreakPoints(m_warningFillBreakPoint, m_cautionFillBreakPoint, false, false, true);
		}

		protected override void CallBrushChanged()
		{
			BarBrushChanged?.Invoke(this, EventArgs.Empty);
		}

		#endregion
	}
}
