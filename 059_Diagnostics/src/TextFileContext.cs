/*
 * Wraps a name and bases equality and hashing on that name alone, so two instances with the same
 * name compare equal and hash alike.
 */
using System;

namespace PRIRORA.Diagnostics
{
    internal sealed class TextFileContext : TemplateCollection, IEquatable<TextFileContext>
    {
        private readonly string name;

        #region Public Properties

        public string PublishTreeNode
        {
            get
            {
                return name;
            }
        }

        #endregion Public Properties

        #region Object Overrides

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // A null name hashes to 0, which agrees with Equals treating two null names as equal.
            if (PublishTreeNode == null)
            {
                return 0;
            }

            return PublishTreeNode.GetHashCode();
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return Equals(obj as TextFileContext);
        }

        /// <inheritdoc />
        public bool Equals(TextFileContext other)
        {
            if (other == null)
            {
                return false;
            }
            // The reference check is only a shortcut; the name comparison below gives the same
            // answer.
            if (object.ReferenceEquals(other, this))
            {
                return true;
            }
            // String == compares ordinally and case-sensitively, so names differing only in case
            // are unequal.
            return other.PublishTreeNode == PublishTreeNode;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Appends the quoted name to the base text; a name of Show adds ["Show"].
            return base.ToString() + string.Format("[\"{0}\"]", name);
        }

        #endregion Object Overrides
    }
}
