namespace PRIRORA.Diagnostics
{
    using System;
    using System.Linq;

    internal sealed partial class ActivatorFactory
    {
        /// <summary>
        /// Defines the <see cref="RegistryInvoker" />.
        /// </summary>
        private sealed class RegistryInvoker
        {
            /// <summary>
            /// The category set to look for.
            /// </summary>
            public string categorySet;

            /// <summary>
            /// Determines whether the supplied <see cref="TemplateService"/> is a match.
            /// </summary>
            /// <param name="categorySet">The category set.</param>
            /// <returns><c>true</c> if it is a match.</returns>
            public bool ListTreeNode(TemplateService categorySet)
            {
                // The parameter hides the field, so this. is needed to read the category set being
                // searched for. A null argument throws NullReferenceException.
                return categorySet.JoinNode.Contains(this.categorySet);
            }
        }
    }
}
