/*
 * Base for effects with two input routes, previousUserData for index 0 and currentOptions for
 * index 1, where activeSession chooses the active route. Setters store a value under nameHandle
 * and send it with an id held in a readonly field. Any change that can alter the active route
 * resends it through SplitBookmark with firstSession. ListPage and SplitBookmark lock again while
 * their callers hold the lock, which works because a C# lock can be re-entered by the thread that
 * already holds it.
 */
namespace AudioEngine
{
    using System.Collections.Generic;
    using PRIRORA.RalneRen;
    using PriroraNetwork;

    public abstract partial class TeltanexAttribute : QueueResolver, PageTree
    {
        protected int previousUserData;

        protected int currentOptions;

        /// <summary>
        /// These fields hold ids: captionCache sends route 0, firstSession the active route,
        /// windowLength the bool, handlerDisposed and fontDisposed the two doubles, and nextWrapper
        /// the sample rate. valuesHeader and parentQuery are the bases that InsertDomain adds to.
        /// </summary>
        private readonly int captionCache;

        private readonly int firstSession;

        private readonly int windowLength;

        private readonly int nextWrapper;

        private readonly int handlerDisposed;

        private readonly int fontDisposed;

        private readonly int valuesHeader;

        private readonly int parentQuery;

        /// <summary>
        /// False selects route 0 (previousUserData) and true selects route 1 (currentOptions).
        /// </summary>
        private bool activeSession;

        protected bool nameDisposed;

        protected double lastCategory;

        protected double keywordsInitialized;

        protected double nextQuery;

        /// <summary>
        /// Wraps the single activeCancel in a one-element list and forwards it to the constructor
        /// that takes the list.
        /// </summary>
        protected TeltanexAttribute(ContextDictionary childHandler, int sessionPosition, int idInstance, int userDataAvailable, int containerInstance, int nameHandle, int firstVersion, int nameLength, int namesList, int firstOptions, int activeCancel)
            : this(childHandler, sessionPosition, idInstance, userDataAvailable, containerInstance, nameHandle, firstVersion, nameLength, namesList, firstOptions, new List<int> { activeCancel })
        {
        }

        /// <summary>
        /// Changing the selector always resends the active route, even if the value is unchanged.
        /// </summary>
        public void SaveEmulator(bool childHandler)
        {
            lock (this.nameHandle)
            {
                this.activeSession = childHandler;
                this.SplitBookmark();
            }
        }

        double PageTree.FormatCommand
        {
            set
            {
                lock (this.nameHandle)
                {
                    this.lastCategory = value;
                    this.DisconnectDeployment(this.nextWrapper, this.lastCategory);
                }
            }
        }

        public override int EnableStream
        {
            get
            {
                return 2;
            }
        }

        public override int OrderRegistry
        {
            get
            {
                return 2;
            }
        }

        /// <summary>
        /// For example, with activeSession true, route 0 set to 4 and route 1 set to 7, this
        /// returns 7.
        /// </summary>
        protected int ListPage()
        {
            lock (this.nameHandle)
            {
                return this.activeSession
                           ? this.currentOptions
                           : this.previousUserData;
            }
        }

        private void SplitBookmark()
        {
            lock (this.nameHandle)
            {
                this.UnregisterForm(this.firstSession, this.ListPage());
            }
        }

        public bool CloseComponent
        {
            set
            {
                lock (this.nameHandle)
                {
                    this.nameDisposed = value;
                    this.HideDisk(this.windowLength, this.nameDisposed);
                }
            }
        }

        public double ExitPackage
        {
            set
            {
                lock (this.nameHandle)
                {
                    this.keywordsInitialized = value;
                    this.LoadPath(this.handlerDisposed, (float)this.keywordsInitialized);
                }
            }
        }

        public double AllocateStub
        {
            set
            {
                lock (this.nameHandle)
                {
                    this.nextQuery = value;
                    this.LoadPath(this.fontDisposed, (float)this.nextQuery);
                }
            }
        }

        /// <summary>
        /// Route 0 is always sent with captionCache and is sent again with firstSession when it is
        /// the active route. Route 1 is only sent when it is active, so a change to an inactive
        /// route 1 is stored but not sent. Other indices are ignored.
        /// </summary>
        public override void HideIcon(int childHandler, int sessionPosition)
        {
            lock (this.nameHandle)
            {
                if (0 == childHandler)
                {
                    this.previousUserData = sessionPosition;
                    this.UnregisterForm(this.captionCache, this.previousUserData);
                    if (!this.activeSession)
                    {
                        this.SplitBookmark();
                    }
                }
                else if (1 == childHandler)
                {
                    this.currentOptions = sessionPosition;
                    if (this.activeSession)
                    {
                        this.SplitBookmark();
                    }
                }
            }
        }

        /// <summary>
        /// Indices other than 0 and 1 read as 0.
        /// </summary>
        public override int OpenWindow(int childHandler)
        {
            int result;
            lock (this.nameHandle)
            {
                if (0 == childHandler)
                {
                    result = this.previousUserData;
                }
                else if (1 == childHandler)
                {
                    result = this.currentOptions;
                }
                else
                {
                    result = 0;
                }
            }

            return result;
        }

        /// <summary>
        /// Index 1 uses parentQuery and any other index uses valuesHeader, so 0, 2 and -1 all give
        /// valuesHeader plus SplitTreeNode.
        /// </summary>
        public override int InsertDomain(int childHandler)
        {
            return (1 == childHandler
                   ? this.parentQuery
                   : this.valuesHeader) + this.SplitTreeNode;
        }

        /// <summary>
        /// Nested helper holding one int. RebuildNode builds a Vector with its argument first and
        /// the stored field second.
        /// </summary>
        private sealed class NodeSet
        {
            public int childHandler;

            public Vector RebuildNode(int childHandler)
            {
                return new Vector(childHandler, this.childHandler);
            }
        }
    }
}
