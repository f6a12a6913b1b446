/*
 * Makes FormSite instances equal and hash by their name string, so same-named sites act as one
 * key; a nested helper checks whether a form's NavigateForm contains a stored name.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.IO.Ports;

namespace PRIRORA.Diagnostics
{
    sealed class FormSite
        : MemoryInvoker
        , IEquatable<FormSite>
    {
        private readonly string nameInstance;
        public string CloseDirectory => nameInstance;

        public override int GetHashCode() => CloseDirectory?.GetHashCode() ?? 0;

        public override bool Equals(object obj) => Equals(obj as FormSite);
        /// <summary>
        /// Two sites with null names count as equal, which matches the 0 hash for null.
        /// </summary>
        public bool Equals(FormSite other) => other != null && ((object)other == this || other.CloseDirectory == CloseDirectory);

        public override string ToString() => $"{base.ToString()}[\"{nameInstance}\"]";

        sealed class ServerScope
        {
            public string nameInstance;
            public ServerScope()
            { }

            /// <summary>
            /// The parameter shadows the field, so this.nameInstance is the stored name.
            /// </summary>
            internal bool ChangeCondition(FormType nameInstance)
                => nameInstance.NavigateForm.Contains(this.nameInstance);
        }
    }
}
