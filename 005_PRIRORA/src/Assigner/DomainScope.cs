/*
 * Holds an immutable control and function pair that is compared by value, so two instances with
 * equal fields are equal and hash alike and can serve as dictionary keys or set members. The
 * fields are set only in the constructor and read through the ctrl and fn getters.
 */
namespace PRIRORA.AssignerLib
{
    internal sealed class DomainScope<TControl, TFunction>
    {
        #region Private Fields

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly TControl controlValue;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly TFunction functionValue;

        #endregion

        #region Public Constructors

        [System.Diagnostics.DebuggerHidden]
        public DomainScope(TControl controlValue, TFunction functionValue)
        {
            this.controlValue = controlValue;
            this.functionValue = functionValue;
        }

        #endregion

        #region Public Properties

        public TControl ctrl
        {
            get
            {
                return controlValue;
            }
        }

        public TFunction fn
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
            // The as cast yields null for null and for any other type, including another generic
            // instantiation, so Equals returns false for them.
            var other = value as DomainScope<TControl, TFunction>;
            // The default comparers accept null fields, so two scopes whose values are both null
            // are equal.
            return other != null && System.Collections.Generic.EqualityComparer<TControl>.Default.Equals(controlValue, other.controlValue) && System.Collections.Generic.EqualityComparer<TFunction>.Default.Equals(functionValue, other.functionValue);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Mixes both field hashes into one value, so equal pairs always produce equal hashes;
            // unchecked lets the first product wrap on overflow.
            return unchecked(-881103925 * -1521134295 + System.Collections.Generic.EqualityComparer<TControl>.Default.GetHashCode(controlValue)) * -1521134295 + System.Collections.Generic.EqualityComparer<TFunction>.Default.GetHashCode(functionValue);
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // Doubled braces print literal braces, and a null field prints as empty text, e.g. {
            // ctrl = A, fn =  }.
            return string.Format(null, "{{ ctrl = {0}, fn = {1} }}", new object[] { controlValue == null ? null : controlValue.ToString(), functionValue == null ? null : functionValue.ToString() });
        }

        #endregion
    }
}
