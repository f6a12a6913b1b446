/*
 * Holds five double values; JoinCommand, which the constructor also runs, sets A through D to zero
 * and E to one.
 */
namespace AudioEngine
{
	internal class ConnectionTable
	{
		public ConnectionTable()
		{ JoinCommand(); }

		public double A { get; set; }
		public double B { get; set; }
		public double C { get; set; }
		public double D { get; set; }
		public double E { get; set; }

		public void JoinCommand()
		{
			A = 0.0;
			B = 0.0;
			C = 0.0;
			D = 0.0;
			E = 1.0;
		}
	}
}
