/*
 * Builds an operation monitor whose base filter accepts dispatcher operations whose Name contains
 * a given substring. The substring is stored twice: in a small holder whose method becomes the
 * filter, and in a field that drives equality, hashing and the string form.
 */
namespace PRIRORA.Diagnostics {
    using System;
    using System.Linq;
    internal sealed class ToolbarAttribute : OperationMonitor, IEquatable<ToolbarAttribute> {
        /// <summary>
        /// Holds the substring so that its instance method can be passed to the base constructor as
        /// the filter.
        /// </summary>
        private sealed class XmlFileQueue {
            public string childLock;
            internal bool ChangeCondition(DispatcherOperationInfo childLock) {
                return childLock.Name.Contains(this.childLock);
            }
        }
        private readonly string childLock;
        // Counts the posted operations whose method name contains the call-out description.
        public ToolbarAttribute(string childLock) : base(new XmlFileQueue { childLock = childLock }.ChangeCondition) {
            this.childLock = childLock;
        }
        public string FreeFile {
            get {
                return this.childLock;
            }
        }
        public override int GetHashCode() {
            // A null substring hashes to 0, which matches Equals treating two null substrings as
            // equal.
            if (this.FreeFile == null) {
                return 0;
            }
            return this.FreeFile.GetHashCode();
        }
        public override bool Equals(object obj) {
            return this.Equals(obj as ToolbarAttribute);
        }
        public bool Equals(ToolbarAttribute other) {
            if (other == null) {
                return false;
            }
            if((object)other == this) {
                return true;
            }
            // String == compares ordinally, so matching differs by case, such as "Paint" versus
            // "paint".
            return other.FreeFile == this.FreeFile;
        }
        public override string ToString() {
            // For the substring Paint this appends ["Paint"] to the base text.
            return base.ToString() + String.Format("[\"{0}\"]", this.childLock);
        }
    }
}
