namespace PRIRORA.DspIO
{
    using System.Collections.Generic;

    /// <summary>
    ///     Holds a range of indexed DSP inputs and outputs.
    /// </summary>
    public class IndexedIORange
    {
        /// <summary>
        /// Both arrays come from the same offset and length, so input i and output i share the same
        /// index within the range.
        /// </summary>
        private readonly int length;
        private readonly CoreInput[] inputs;
        private readonly CoreOutput[] outputs;

        /// <summary>
        ///     Initializes a new instance of the <see cref="IndexedIORange" /> class.
        /// </summary>
        /// <param name="ioSource">
        ///     The IO  source.
        /// </param>
        /// <param name="ioOffset">
        ///     The IO Offset.
        /// </param>
        /// <param name="length">
        ///     The number of inputs and outputs in the range.
        /// </param>
        public IndexedIORange(IHasIndexedIO ioSource, int ioOffset, int length)
        {
            this.length = length;
            // No bounds check is done here; an offset or length outside the range is passed on to
            // ioSource.
            this.inputs = ioSource.GetIndexedInputs(ioOffset, length);
            this.outputs = ioSource.GetIndexedOutputs(ioOffset, length);
        }

        /// <summary>
        ///     Gets the length.
        /// </summary>
        public int Length
        {
            get
            {
                return this.length;
            }
        }

        /// <summary>
        ///     Gets the inputs.
        /// </summary>
        public IEnumerable<CoreInput> Inputs
        {
            get
            {
                return this.inputs;
            }
        }

        /// <summary>
        ///     Gets the outputs.
        /// </summary>
        public IEnumerable<CoreOutput> Outputs
        {
            get
            {
                return this.outputs;
            }
        }
    }
}
