/*
 * Holds five double values A to E; GenerateAssembly, which the constructor calls, sets A through D
 * to 0 and E to 1.
 */
namespace AudioEngine
{
	internal class PackageFactory
	{
		private double valueA;
		private double valueB;
		private double valueC;
		private double valueD;
		private double valueE;

		public PackageFactory()
		{
			this.GenerateAssembly();
		}

		public double A
		{
			get { return this.valueA; }
			set { this.valueA = value; }
		}

		public double B
		{
			get { return this.valueB; }
			set { this.valueB = value; }
		}

		public double C
		{
			get { return this.valueC; }
			set { this.valueC = value; }
		}

		public double D
		{
			get { return this.valueD; }
			set { this.valueD = value; }
		}

		public double E
		{
			get { return this.valueE; }
			set { this.valueE = value; }
		}

		/// <summary>
		/// Can be called again to bring an instance back to its construction state; the class has
		/// no other reset.
		/// </summary>
		public void GenerateAssembly()
		{

			A = 0.0;
			B = 0.0;
			C = 0.0;
			D = 0.0;
			E = 1.0;
		}

	}
}
