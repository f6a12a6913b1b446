/*
 * Holds an immutable control and function pair that is compared by value and exposed through the
 * control and function getters. Equality, hashing and text all use the same two fields, so equal
 * pairs hash alike and can key hash-based collections.
 */
namespace PRIRORA.AssignerLib
{
    internal sealed class PackageSettings<TControl, TFunction>
    {
        #region Private Fields

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly TControl controlValue;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly TFunction functionValue;

        #endregion

        #region Public Constructors

        [System.Diagnostics.DebuggerHidden]
        public PackageSettings(TControl controlValue, TFunction functionValue)
        {
            this.controlValue = controlValue;
            this.functionValue = functionValue;
        }

        #endregion

        #region Public Properties

        public TControl control
        {
            get
            {
                return controlValue;
            }
        }

        public TFunction function
        {
            get
            {
                return functionValue;
            }
        }

        #endregion

        #region Public Methods

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            // Only another PackageSettings with the same type arguments can be equal; null and any
            // other type, even a DomainScope holding the same values, give false.
            var other = value as PackageSettings<TControl, TFunction>;
            // The default comparers use each type's own equality and accept null fields.
            return other != null && System.Collections.Generic.EqualityComparer<TControl>.Default.Equals(controlValue, other.controlValue) && System.Collections.Generic.EqualityComparer<TFunction>.Default.Equals(functionValue, other.functionValue);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Combines the two field hashes with a fixed seed and multiplier; unchecked lets the
            // first product wrap instead of throwing.
            return unchecked(1899156865 * -1521134295 + System.Collections.Generic.EqualityComparer<TControl>.Default.GetHashCode(controlValue)) * -1521134295 + System.Collections.Generic.EqualityComparer<TFunction>.Default.GetHashCode(functionValue);
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // Prints, for example, { control = A, function = B }; a null field prints as empty
            // text.
            return string.Format(null, "{{ control = {0}, function = {1} }}", new object[] { controlValue == null ? null : controlValue.ToString(), functionValue == null ? null : functionValue.ToString() });
        }

        #endregion
    }
}
