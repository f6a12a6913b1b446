using System;
using System.Collections.Generic;

namespace Routing.ViewModels
{
    /// <summary>
    ///     Creates selection change operations over
    ///     a chain of lists that are accessed by index.
    /// </summary>
    /// <typeparam name="T">
    ///     The type of list element being operated on.
    /// </typeparam>
    internal sealed class WindowSerializerDriveConverter<T>
    {
        /// <summary>
        ///     Maximum list index
        /// </summary>
        private readonly Int32 mIndexLast;

        /// <summary>
        ///     Function that returns the list for a given index
        /// </summary>
        private readonly Func<Int32, IList<T>> mSideEffect;

        /// <summary>
        ///     Creates an instance for the given metrics
        /// </summary>
        /// <param name="indexLast"></param>
        /// <param name="sideEffect"></param>
        public WindowSerializerDriveConverter(Int32 indexLast, Func<Int32, IList<T>> sideEffect)
        {
            // Valid list indexes run from 0 to this value inclusive, so a chain of three lists is
            // created with 2.
            mIndexLast = indexLast;
            // The function is called each time a target, parent or child list is read, so an
            // operation always sees the list as it is at that moment.
            mSideEffect = sideEffect;
        }

        /// <summary>
        ///     Returns maximum list index
        /// </summary>
        public Int32 MaxListIndex { get { return mIndexLast; } }

        /// <summary>
        ///     Returns the function that gets a list by its index
        /// </summary>
        public Func<Int32, IList<T>> GetListByIndex { get { return mSideEffect; } }

        /// <summary>
        ///     Returns a change operation for the given list
        /// </summary>
        /// <param name="newIndex">
        ///     The index of the selected list
        /// </param>
        /// <param name="sourceList">
        ///     The items added
        /// </param>
        /// <param name="processedList">
        ///     The items removed
        /// </param>
        /// <returns>
        ///     A change operation
        /// </returns>
        /// <exception cref="ArgumentOutOfRangeException">
        ///     <paramref name="newIndex"/> is less than 0
        ///     or greater than <see cref="MaxListIndex"/>.
        /// </exception>
        public OutlineEditorDriveConverter<T> CheckComponent(Int32 newIndex, IList<T> sourceList, IList<T> processedList)
        {
            // Both bounds are inclusive: with a maximum of 2, indexes 0, 1 and 2 pass and 3
            // throws.
            if (newIndex < 0 || newIndex > MaxListIndex)
            {
                // The reported parameter name differs from the actual parameter name newIndex.
                throw new ArgumentOutOfRangeException("indexOfTargetList");
            }
            // The operation keeps a reference to this factory so it can look up the target, parent
            // and child lists later.
            return new OutlineEditorDriveConverter<T>(newIndex, sourceList, processedList, this);
        }
    }
}
