/*
 * Parameter whose ushort native value is read from a fixed address of a ViewOptionsServerLayout
 * host. That host serves both as the base host and as the source ShowIcon reads. Name and address
 * are fixed at construction. Dispose drops the host reference, after which reads return false.
 */
namespace PRIRORA.IODevice {
    public abstract class XmlFileSerializerServerLayout<TValue> : XmlFileTypeServerLayout<TValue> {
        private readonly string name;
        private readonly ushort address;
        private ViewOptionsServerLayout bitField;

        protected XmlFileSerializerServerLayout(ViewOptionsServerLayout host, ushort address, string name) : base(host) {
            BitField = host;
            this.address = address;
            this.name = name;
        }

        protected ViewOptionsServerLayout BitField {
            get {
                return bitField;
            }
            private set {
                bitField = value;
            }
        }

        public override string Name {
            get {
                return name;
            }
        }

        protected ushort DeleteProcess {
            get {
                return address;
            }
        }

        /// <summary>
        /// nativeValue is set to 0 first so it is defined when BitField is null. Otherwise
        /// ExitMemory gives both the result and the value.
        /// </summary>
        public override bool ShowIcon(out ushort nativeValue) {
            nativeValue = 0;
            ViewOptionsServerLayout field = BitField;
            return field != null && field.ExitMemory(address, out nativeValue);
        }

        /// <summary>
        /// Example: address 12, name Speed and value 5 on host H give H.Parameter[12]["Speed"][5].
        /// </summary>
        public override string ToString() {
            string format = "{0}.Parameter[{1}][\"{2}\"][{3}]";
            object[] args = new object[4] { Host, address, Name, FormattedValue };
            return string.Format(format, args);
        }

        protected override void Dispose(bool disposing) {
            try {
                if (disposing) {
                    BitField = null;
                }
            } finally {
                base.Dispose(disposing);
            }
        }
    }
}
