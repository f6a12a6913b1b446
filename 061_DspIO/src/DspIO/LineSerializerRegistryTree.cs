using System;
using PRIRORA;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;

namespace DspIO
{
    /// <summary>
    /// Intermediate DSP input - a 'portal' that device instance provides between high-level API and the DSP inputs themselves.
    /// </summary>
    public sealed class LineSerializerRegistryTree : MenuSerializerRegistryTree, ImageTypeRegistryTree, ResourceRegistryTree<int>, TemplateTokenRegistryTree
    {
        /// <summary>
        /// Родительский выход.
        /// </summary>
        private readonly DialogFactoryRegistryTree parentLockAndcancelInitialized;

        /// <summary>
        /// Обработчики события смены слота.
        /// </summary>
        private EventHandler<OptionsDesignerRegistryTree> b;

        #region Constructor
        /// <summary>
        /// .ctor
        /// </summary>
        /// <param name="urlList">Parent DSP output.</param>
        private LineSerializerRegistryTree(DialogFactoryRegistryTree urlList)
            : base()
        {
            // The instance subscribes to its parent's disabled event, and the constructor never
            // removes it, so the parent keeps this instance reachable.
            parentLockAndcancelInitialized = urlList;

            parentLockAndcancelInitialized.keywordsCount += CloneResource;
        }
        #endregion

        #region Fields
        /// <summary>
        /// Known instances by index.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<int, LineSerializerRegistryTree> managerHeaderAndcancelInitialized = new System.Collections.Generic.Dictionary<int, LineSerializerRegistryTree>();
        #endregion

        #region Static methods
        /// <summary>
        /// Find DSP input by DSP route number.
        /// </summary>
        /// <param name="urlList">DSP route number.</param>
        /// <returns><see cref="LineSerializerRegistryTree"/> object, or null if DSP route ref out of range.</returns>
        public static LineSerializerRegistryTree FindActivity(int urlList)
        {
            var lockTaken = false;
            LineSerializerRegistryTree enpty;
            try
            {
                System.Threading.Monitor.Enter(managerHeaderAndcancelInitialized, ref lockTaken);
                // Route numbers start at 1 and the table keys start at 0: route 3 is stored under
                // key 2. An unknown number yields null.
                enpty = managerHeaderAndcancelInitialized.ContainsKey(urlList - 1) ? managerHeaderAndcancelInitialized[urlList - 1] : null;
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(managerHeaderAndcancelInitialized);
                }
            }
            return enpty;
        }

        /// <summary>
        /// Find DSP input that corresponds to the block input on the block, using block and block input number.
        /// </summary>
        /// <param name="urlList">Block input to resolve DSP input for.</param>
        /// <returns>DSP input object to user-land code, null if DSP input not found.</returns>
        public static LineSerializerRegistryTree FindActivity(DialogFactoryRegistryTree urlList)
        {
            // The parent's index is shifted by one to a route number, which FindActivity(int)
            // shifts back, so index 4 finds key 4.
            return FindActivity(urlList.ResolveDockingPane + 1);
        }

        #endregion
        #region MenuSerializerRegistryTree Members
        /// <summary>
        /// Серийно-адрессный идентификатор.
        /// </summary>
        public int Index
        {
            get { return parentLockAndcancelInitialized.ResolveDockingPane; }
        }
        /// <summary>
        /// User-friendly идентификатор.
        /// </summary>
        public string RouteName
        {
            get { return "Input"; }
        }
        /// <summary>
        /// Point resolved by DSP input.
        /// </summary>
        public RoutingAssignerArgs.RoutingPoint RoutingPoint
        {
            get { return RoutingAssignerArgs.RoutingPoint.Output; }
        }
        /// <summary>
        /// Декларация идентичности устр-ва.
        /// </summary>
        public ILabelsFormat SearchActivator
        {
            get { return null; }
        }

        /// <summary>
        /// Slot 0 yields the block slot and reports success. Any other slot yields the listener
        /// slot but returns false, which the routing tree treats as a failure to resolve.
        /// </summary>
        public bool ExitServer(out int urlList, int cancelInitialized = 0)
        {
            if (cancelInitialized == 0)
            {
                urlList = parentLockAndcancelInitialized.DisconnectDialog;
                return true;
            }
            else
            {
                urlList = parentLockAndcancelInitialized.SortForm;
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Number of slots.
        /// </summary>
        /// <returns></returns>
        public int AddTreeNode()
        {
            // There is always exactly one slot, so the route clear runs only for slot 0.
            return 1;
        }

        #region Contracted Events
        /// <summary>
        /// DSP input source route number change event; never raised.
        /// </summary>
        public event EventHandler<BitmapHelperRegistryTree> namesLength { add { } remove { } }

        /// <summary>
        /// Event raised when the DSP input source route slot (the output) has changed.
        /// </summary>
        public event EventHandler<OptionsDesignerRegistryTree> variableHandle
        {
            add
            {
                EventHandler<OptionsDesignerRegistryTree> enpty;
                EventHandler<OptionsDesignerRegistryTree> rezult;
                do
                {
                    enpty = b;
                    rezult = (EventHandler<OptionsDesignerRegistryTree>)Delegate.Combine(enpty, value);
                }
                while (enpty != System.Threading.Interlocked.CompareExchange(ref b, rezult, enpty));
            }
            remove
            {
                EventHandler<OptionsDesignerRegistryTree> enpty;
                EventHandler<OptionsDesignerRegistryTree> rezult;
                do
                {
                    enpty = b;
                    rezult = (EventHandler<OptionsDesignerRegistryTree>)Delegate.Remove(enpty, value);
                }
                while (enpty != System.Threading.Interlocked.CompareExchange(ref b, rezult, enpty));
            }
        }
        #endregion
        #region Virtual methods

        private void CleanDatabase(OptionsDesignerRegistryTree urlList)
        {
            EventHandler<OptionsDesignerRegistryTree> k = b;
            if (k != null)
            {
                k(this, urlList);
            }
        }
        #endregion
        #region Event handlers

        private void CloneResource(object urlList, EventArgs cancelInitialized)
        {
            // When the parent is disabled, listeners are told that slot 0 now uses the parent's
            // current block slot, which makes the routing tree remake those routes.
            CleanDatabase(new OptionsDesignerRegistryTree(0, parentLockAndcancelInitialized.DisconnectDialog));
        }
        #endregion

        #region Overrides of object

        public override string ToString()
        {
            return typeof(LineSerializerRegistryTree).Name + string.Format(" [{0}] [point: {1}] [name: {2}]", parentLockAndcancelInitialized, RoutingPoint, RouteName);
        }
        #endregion

        private static int ToggleProcess(DialogFactoryRegistryTree urlList)
        {
            return urlList.ResolveDockingPane;
        }
    }
}
