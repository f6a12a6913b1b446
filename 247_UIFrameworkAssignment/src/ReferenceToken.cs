using System.Collections.Generic;

namespace UIFramework.Assignment
{
    /// <summary>
    /// Base of the token tree; a token without children yields an empty sequence.
    /// </summary>
    internal abstract class ReferenceToken
    {
        protected ReferenceToken() { }

        /// <summary>
        /// The inner tokens of the outer token.
        /// </summary>
        public virtual IEnumerable<ReferenceToken> Children
        {
            get
            {
                yield break;
            }
        }
    }
}
