using PRIRORA.SolraLor.Domains;

namespace PRIRORA.IODevice
{
    // Base SolraLorParameter (not providing any additional mechanism for defining the valid range)
    public abstract class FileContextRegistryTree<TFormatted> : DomainDesignerRegistryTree<TFormatted>
    {
        private readonly string name;
        private readonly ushort parameterIndex;
        private QueueServiceRegistryTree io;

        /// <summary>
        /// The index and name are fixed here for the object's lifetime; only the IO reference is
        /// released on dispose.
        /// </summary>
        protected FileContextRegistryTree(QueueServiceRegistryTree io, ushort index, string name)
            : base(io)
        {
            BitField = io;
            parameterIndex = index;
            this.name = name;
        }

        protected QueueServiceRegistryTree BitField
        {
            get
            {
                return io;
            }
            private set
            {
                io = value;
            }
        }

        public override string Name
        {
            get
            {
                return name;
            }
        }

        protected ushort AllocateOutlineAndTestStream
        {
            get { return parameterIndex; }
        }

        public override bool GetCurrentNativeValue(out ushort nativeValue)
        {
            nativeValue = 0;

            // We have to return false if the IO is null. This may
            // occur if the user has deleted the IO but we still
            // need to execute the command.
            var io = BitField;
            // A null IO reports false with nativeValue left at 0, so callers must check the result
            // before using the value.
            return io != null && io.UncheckAssembly(parameterIndex, out nativeValue);
        }

        public override string ToString()
        {
            // Produces text such as Host.Parameter[3]["Gain"][value], with the index shown before
            // the name.
            return string.Format(
                "{0}.Parameter[{1}][\"{2}\"][{3}]",
                Host,
                parameterIndex,
                Name,
                FormattedValue
            );
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Dropping the IO reference makes later reads of the current value return
                    // false instead of reaching a released IO.
                    BitField = null;
                }
            }
            finally
            {
                // Base disposal runs even if clearing the reference throws.
                base.Dispose(disposing);
            }
        }
    }
}
