using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    ///     A LinkGroup represents a set of Functions which are associated via a Link.
    ///     They may be completely unlinked, or just linked in one or more ways
    /// </summary>
    public class LinkGroup
    {
        #region Constructors

        /// <summary>
        ///     A call to the constructor denotes that a LinkGroup is to be created to which
        ///     FunctionAssignables may be added, and thereafter, a link may take place. This is
        ///     not to say that every generated FunctionAssignable is eligibile for
        ///     linking,
        ///     only that a LinkGroup to support such linking is available.
        /// </summary>
        /// <param name="inputOriginId">An ID representing the source of the Link (see ArgType)</param>
        public LinkGroup(int? inputOriginId = null)
        {
            this.inputOriginId = inputOriginId;
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Logic to determine a match on OriginId's in a Link
        /// </summary>
        /// <param name="linkInputOriginId">the OriginId used in Link, Null means Don't Care</param>
        /// <param name="inputOriginId">The OriginId requesting</param>
        /// <returns>
        ///     True if there is a match, False otherwise
        /// </returns>
        /// <remarks>
        ///     Null = "don't care" for Link OriginId
        /// </remarks>
        public static bool ActOnId(int? linkInputOriginId, int? inputOriginId)
        {
            // A null link origin matches any input origin. A non-null one matches only an equal
            // input origin, and a null input origin does not match it.
            return (!(linkInputOriginId == null)) ? (inputOriginId == linkInputOriginId) : true;
        }

        /// <summary>
        ///     Checks to see if pass the OriginId check (see ActOnId)
        /// </summary>
        /// <param name="inputOriginId">The Link OriginID to check if it acts on the LinkGroup's id</param>
        /// <returns>
        ///     Is the inputOriginId valid for links with OriginId of linkInputOriginId
        /// </returns>
        private bool ActsOnOriginId(int? inputOriginId)
        {
            return ActOnId(this.inputOriginId, inputOriginId);
        }

        /// <summary>
        ///     Locates all the Linked Functions in this linkGroup
        /// </summary>
        /// <param name="inputFunction">The requested input function or NULL if not known</param>
        /// <param name="inputOriginId">The input id of the request</param>
        /// <returns>A list of the linked functions</returns>
        public List<GenericAssignerFunction> GetLinkedFunctions(GenericAssignerFunction inputFunction, int? inputOriginId)
        {
            // inputFunction is dereferenced in IsHeldByOtherTouch before the lock, so null is not
            // allowed.
            PriroraAssert.Assert(null != inputFunction);
            
            // A shared empty list is returned when the link does not act. Callers must not add to
            // it, because every group uses the same instance.
            List<GenericAssignerFunction> list = EmptyLinkedFunctions;
            // Nothing is linked when the origin does not match, when the link is suspended, or
            // when another control's touch holds the input function.
            if (ActsOnOriginId(inputOriginId) && !LinkSuspended && !IsHeldByOtherTouch(inputFunction))
            {
                lock (syncObject)
                {
                    list = new List<GenericAssignerFunction>(listInternal.Count);
                    foreach (GenericAssignerFunction item in listInternal)
                    {
                        // The input function is excluded from its own result, and so is any member
                        // held by another touch.
                        if (!object.ReferenceEquals(item, inputFunction) && !IsHeldByOtherTouch(item))
                        {
                            list.Add(item);
                        }
                    }
                }
            }

            PriroraAssert.Assert(null != list);
            return list;
        }

        /// <summary>
        /// Only functions whose assigned control is touched are looked up in the touch sets.
        /// Untouched functions are never held.
        /// </summary>
        private bool IsHeldByOtherTouch(GenericAssignerFunction fn)
        {
            bool ret = false;
            if (fn.GenericFunction.AssignedControlTouched)
            {
                bool touchKeyBeingHeld;
                ret = DeployCommand(fn, out touchKeyBeingHeld);
            }

            return ret;
        }

        /// <summary>
        /// Returns true when the function is among the touched items but is not the first one
        /// touched. That first touch keeps control, and later ones are held.
        /// </summary>
        internal bool DeployCommand(GenericAssignerFunction sourceIdEvt, out bool touchKeyBeingHeld)
        {
            bool ret = false;

            lock (syncObject)
            {
                if (0 < allTouchedItems.Count)
                {
                    if (!object.ReferenceEquals(lastTouchedItem, sourceIdEvt))
                    {
                        ret = allTouchedItems.Contains(sourceIdEvt);
                    }
                }

                // Reports whether any touch is active. This is set even when the method returns
                // false.
                touchKeyBeingHeld = null != lastTouchedItem;
            }

            return ret;
        }

        /// <summary>
        ///     Update the touch state for the source of the linked touch event
        /// </summary>
        /// <param name="touchedFunction"></param>
        /// <param name="touched"></param>
        /// <param name="inputOriginId"></param>
        public void SetTouchState(GenericAssignerFunction touchedFunction, bool touched, int? inputOriginId)
        {
            if (ActsOnOriginId(inputOriginId))
            {
                lock (syncObject)
                {
                    // Only the first touch becomes lastTouchedItem. Later touches are added to the
                    // set, but they do not take it over.
                    if (touched)
                    {
                        if (null == lastTouchedItem)
                        {
                            lastTouchedItem = touchedFunction;
                        }

                        allTouchedItems.Add(touchedFunction);
                    }
                    else
                    {
                        // When the first touch is released, lastTouchedItem becomes null and is
                        // not handed to another held item. Until a new touch arrives, no item is
                        // treated as the owner.
                        allTouchedItems.Remove(touchedFunction);
                        if (object.ReferenceEquals(lastTouchedItem, touchedFunction))
                        {
                            lastTouchedItem = null;
                        }
                    }
                }
            }
        }

        #endregion

        #region Adding/Removing elements

        /// <summary>
        ///     Add the specified FunctionAssignable to the group
        /// </summary>
        /// <param name="newLinkedFunction">Assignable to add</param>
        public void AddFunction(GenericAssignerFunction newLinkedFunction)
        {
            lock (syncObject)
            {
                listInternal.Add(newLinkedFunction);

                // A function added while already touched by a matching origin starts out as
                // touched, so holding works without a fresh touch event. A null group origin
                // accepts any toucher.
                HashSet<short> touchedBy = newLinkedFunction.TouchedBy();
                if (null != touchedBy && (null == inputOriginId || touchedBy.Contains((short)inputOriginId)))
                {
                    allTouchedItems.Add(newLinkedFunction);
                }
            }

            // Called outside the lock, which avoids holding this group's lock while calling into
            // the function.
            newLinkedFunction.AddLinkGroup(this);
        }

        /// <summary>
        ///     Remove the specified linked function
        /// </summary>
        /// <param name="linkedFunction">FunctionAgnable to remove</param>
        public void RemoveFunction(GenericAssignerFunction linkedFunction)
        {
            // The back-reference is removed before the membership, which is the reverse of
            // AddFunction.
            linkedFunction.RemoveLinkGroup(this);

            lock (syncObject)
            {
                listInternal.Remove(linkedFunction);
                allTouchedItems.Remove(linkedFunction);

                // Removing the owning touch frees the group, so the remaining touched items are no
                // longer held by it.
                if (object.ReferenceEquals(lastTouchedItem, linkedFunction))
                {
                    lastTouchedItem = null;
                }
            }
        }

        #endregion

        #region Properties

        public bool LinkSuspended { get; set; }

        #endregion

        #region Fields

        /// <summary>
        /// Shared across all groups and returned to callers, so its contents must stay empty.
        /// </summary>
        private static readonly List<GenericAssignerFunction> EmptyLinkedFunctions = new List<GenericAssignerFunction>();

        private readonly int? inputOriginId;
        private readonly HashSet<GenericAssignerFunction> allTouchedItems = new HashSet<GenericAssignerFunction>();
        private readonly HashSet<GenericAssignerFunction> listInternal = new HashSet<GenericAssignerFunction>();
        private readonly object syncObject = new object();

        private GenericAssignerFunction lastTouchedItem;

        #endregion
    }
}
