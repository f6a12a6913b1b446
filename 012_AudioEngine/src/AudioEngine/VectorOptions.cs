/*
 * Overrides two integer properties of DspIO.PackageDesigner: UncheckRegistry returns 128 plus
 * ExtractTextFile when QuoteStub is set, otherwise ShowDevice, which is always 0.
 */
namespace AudioEngine
{
    internal sealed class VectorOptions : DspIO.PackageDesigner
    {
        internal VectorOptions(int size)
            : base(size)
        {
        }

        public override int UncheckRegistry
        {
            get
            {
	            if (QuoteStub)
	            {
		            return 128 + ExtractTextFile;
	            }
				return ShowDevice;
            }
        }

		public override int ShowDevice
		{
			get { return 0; }
		}
    }
}
