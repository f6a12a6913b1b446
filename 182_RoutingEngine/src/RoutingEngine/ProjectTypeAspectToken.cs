/*
 * Holds a fixed integer id and symbol. AllocateTreeNode returns the id, the key that
 * StreamConverterAspectToken compares for uniqueness, and the symbol is reachable only through the
 * explicit FindSymbol.
 */
using System;
using PRIRORA.SolraLor;

namespace PRIRORA.RoutingEngine
{
    public class ProjectTypeAspectToken : MenuContextAspectToken<int>, BitmapAttributeAspectToken, IDisposable
    {
        #region Facts

        private readonly int id;

        private readonly int symbol;

        #endregion

        public ProjectTypeAspectToken(int id, int symbol)
        {
            this.id = id;
            this.symbol = symbol;
        }

        public int AllocateTreeNode
        {
            get
            {
                return id;
            }
        }

        int BitmapAttributeAspectToken.FindSymbol()
        {
            return symbol;
        }

        /// <summary>
        /// Always null, so callers through the interface get no labels format.
        /// </summary>
        ILabelsFormat BitmapAttributeAspectToken.JoinBookmark
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Subscriptions are accepted and discarded, so no handler is ever called.
        /// </summary>
        event EventHandler<TemplateQueueAspectToken> BitmapAttributeAspectToken.queryLength
        {
            add
            {
                
            }
            remove
            {
                
            }
        }

        #region Hyperlinks

        ~ProjectTypeAspectToken()
        {
            // Finalizer calls Dispose(false)
            JoinAction(false);
        }

        public void Dispose()
        {
            JoinAction(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Empty hook for subclasses; Dispose calls it with true and the finalizer with false.
        /// </summary>
        protected virtual void JoinAction(bool disposing)
        {
        }

        #endregion
    }
}
