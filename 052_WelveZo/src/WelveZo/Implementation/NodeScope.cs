/*
 * Splits a list of word arrays into byte packets that each stay under a size limit. Every call to
 * FreeMethodAndClonePane takes as many whole arrays as fit after the tree's header. It then
 * prepends the header words the tree computes for them and returns everything as big-endian bytes.
 * The position field carries the next unsent array across calls, and Dispose drops the references
 * to the tree and the arrays.
 */
using System.Linq;
using PRIRORA.WelveZo.Implementation.Messaging;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    #region AttributesEnumerator

    internal sealed class NodeScope : PRIRORA.UtilsLib.DisposableObject
    {
        #region Constants

        private const int BytesPerWord = 4;

        #endregion Constants

        #region Fields

        private ActivityTree tree;

        private uint[][] wordArrays;

        private readonly int wordArrayCount;
        private int position;
        #endregion Fields

        #region Public constructors

        public NodeScope(ActivityTree activityTree, uint[][] wordsArr)
        {
            tree = activityTree;
            wordArrays = wordsArr;
            wordArrayCount = wordArrays.Length;
        }
        #endregion

        #region Public properties

        /// <summary>
        /// This stays true while some arrays have not yet been packed.
        /// </summary>
        public bool RemoveConditionAndClonePane => position != wordArrayCount;

        #endregion Public properties

        #region Public members

        public
            byte[]
        FreeMethodAndClonePane(uint maxLength)
        {
            if (!RemoveConditionAndClonePane)
            {
                throw new System.InvalidOperationException("Enumerator has reached the end");
            }

            // The header size in bytes is the tree's header word count times four. If the header
            // alone reaches maxLength, the method returns null without advancing.
            uint headLength = (tree.ExtractPartitionAndClonePane * (uint)BytesPerWord);
            if (headLength >= maxLength)
            {
                return null;
            }

            var words = new System.Collections.Generic.List<uint[]>();
            while (RemoveConditionAndClonePane)
            {
                uint[] item = wordArrays[position];
                int itemLength = item.Length * BytesPerWord;

                // Because the test is >=, a packet must stay strictly under maxLength. For
                // example, with an 8-byte header and maxLength 32, a 3-word array gives 20 and is
                // taken, then a 5-word array would give 40, so the loop stops.
                uint limit = (uint)(headLength + itemLength);
                if (limit >= maxLength)
                {
                    break;
                }

                headLength = limit;
                words.Add(item);
                ++position;
            }

            // An array too large to fit even alone makes this return null and leaves position on
            // it, so later calls return null as well.
            if (words.Count == 0)
            {
                return null;
            }
            uint[] wordsFlat = words.SelectMany((array) => array).ToArray();
            // The header words are computed from the flattened payload words and placed before
            // them, and the whole sequence is then converted to big-endian bytes.
            return tree.CheckPageAndClonePane(wordsFlat).Concat(wordsFlat).IncreaseAction().ToArray();
        }

        #endregion

        #region DisposableObject override members

        protected override
            void
        Dispose(bool canDisposeManagedResources)
        {
            try
            {
                unchecked
                {
                    if (canDisposeManagedResources)
                    {
                        tree = null;
                        wordArrays = null;
                    }
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }
        #endregion
    }

    #endregion
}
