using System;

using System.Collections.Generic;

namespace PRIRORA.IODevice {

    /// <summary>
    /// Holds an optional ushort; the only instance shown is the empty nextPropStore, since the
    /// constructor is private.
    /// </summary>
    public class DomainFactoryServerLayout {
        #region Fields
        private readonly ushort? data;
        #endregion Fields

        #region Static fields
        /// <summary>
        /// Empty assembly data param
        /// </summary>
        public static readonly DomainFactoryServerLayout nextPropStore = new DomainFactoryServerLayout(default(ushort?));
        #endregion Static fields

        #region Initializer
        /// <summary>
        /// The default parameter makes a missing argument mean no value, not zero.
        /// </summary>
        private DomainFactoryServerLayout(ushort? value = default) => data = value;
        #endregion Initializer

        #region Public properties

        /// <summary>
        /// Returns true if this instance has a value.
        /// </summary>
        public bool DeployIcon => data.HasValue;

        /// <summary>
        /// Returns true and the assigned value if a value is assigned.
        /// Otherwise returns false.
        /// </summary>
        public bool PrintStub(out ushort value) {
            // Zero is a valid stored value, so callers should trust the return value rather than
            // compare the output with zero.
            if (data.HasValue) {
                value = data.Value;
                return true;
            }

            // The output is always assigned; on a miss it is 0.
            value = default;
            return false;
        }
        #endregion Public properties

        /// <summary>
        /// Returns <see cref="IEnumerable{TElement}"/> registered <see cref="System.Type"/> names.
        /// </summary>
        public virtual IEnumerable<string> SearchPartition => System.Linq.Enumerable.Empty<string>();
    }
}
