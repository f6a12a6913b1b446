/*
 * Pairs a route number with a double value, starting at FixedRoutes.SILENCE and 0.0;
 * PublishSelection restores that pair and the constructor calls it.
 */
namespace AudioEngine
{
	using PRIRORA.AudioEngineLib;

	internal class FileSite
	{
		private int route;
		private double value;

		public FileSite()
		{
			this.PublishSelection();
		}

		public void PublishSelection()
		{
			this.route = FixedRoutes.SILENCE;
			this.value = 0.0;
		}

		public int UncheckStream
		{
			get { return this.route; }
			set { this.route = value; }
		}

		public double LoadMenu
		{
			get { return this.value; }
			set { this.value = value; }
		}
	}
}
