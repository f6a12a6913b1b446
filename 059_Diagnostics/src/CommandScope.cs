/*
 * Gives CommandScope value equality based only on its ChangeFile string, with a matching hash
 * code, and a ToString that appends that string in quotes and brackets; the nested MenuConverter
 * checks whether its own string appears in a serializer's RegisterEditor.
 */
using System;

namespace PRIRORA.Diagnostics
{
    sealed class CommandScope : DirectoryService, IEquatable<CommandScope>
    {
        readonly string childCategory;
        public string ChangeFile => this.childCategory;

        /// <summary>
        /// A null ChangeFile hashes to 0, which stays consistent with Equals treating two null
        /// values as equal.
        /// </summary>
        public override int GetHashCode() => this.ChangeFile?.GetHashCode() ?? 0;

        public override bool Equals(object obj) => this.Equals(obj as CommandScope);
        public bool Equals(CommandScope other)
        {
            if (ReferenceEquals(other, null))
                return false;

            if (ReferenceEquals(other, this))
                return true;

            // String == compares text ordinally, so separate instances holding equal text are
            // equal.
            return other.ChangeFile == this.ChangeFile;
        }

        public override string ToString() => base.ToString() + string.Format("[\"{0}\"]", this.childCategory);

        sealed class MenuConverter
        {
            public string colorEnabled;

            /// <summary>
            /// The parameter shadows the field, so this.colorEnabled is the searched value.
            /// </summary>
            public bool OpenStub(XmlFileSerializer colorEnabled) => colorEnabled.RegisterEditor.Contains(this.colorEnabled);
        }
    }
}
