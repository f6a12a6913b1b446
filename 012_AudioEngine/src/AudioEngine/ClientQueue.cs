/*
 * Holds the amp cabinet plugin's settings: an on/off flag, eight float parameters, an input route
 * and a sample-rate value. The constructor runs CheckProject, which resets every field to its
 * default. Each setter stores its value under the filterInitialized lock and then reports it with
 * its own even message code from 4904 to 4924. AttachAddin writes the whole state as one snapshot
 * under code 4900. SortOptions reports the same state with the odd codes 4903 to 4925 and stops at
 * the first call that returns false.
 */
using Utilities;
using ServiceLocator;
using IocpService.Utilities;
using Logging;
using MessageInterface;
using IocpService;

using DirectoryContext = Utilities.DirectoryContext;
using ClientOptions = Utilities.ClientOptions;

namespace AudioEngine
{
    /// <summary>
    /// An Amp Cabinet and Speaker plugin.
    /// </summary>
    public sealed class ClientQueue : DeviceAttribute, DirectoryContext, ClientOptions
    {
        /// <summary>
        /// Starting value of nextTimer, which SortOptions reports as the sample rate; it stays
        /// until ClientOptions.UpdateMethod is set.
        /// </summary>
        private const double query = 99999.0;

        private bool idHandle;
        private float variableEnabled;
        private float queryCache;
        private float color;
        private float parentNode;
        private float dataAvailable;
        private float rootCaption;
        private float userData;
        private float containerAvailable;
        private double nextTimer;

        /// <summary>
        /// Passes code 4906 to the base, the one even code from 4904 to 4924 that none of this
        /// class's setters use; SortOptions reports the input route with the odd code after it,
        /// 4907. CheckProject then sets the defaults.
        /// </summary>
        public ClientQueue(ComponentSerializer nextPropStore, int syncObjectCache) : base(nextPropStore, syncObjectCache, 4906, ResourceQueue.windowHandle)
        {
            this.CheckProject();
        }

        /// <summary>
        /// Resets state without taking the lock and without sending anything: pre amp and post gain
        /// start at 1.0, the other six floats at 0.0, the in-state flag off and the route at
        /// ResourceQueue.syncObjectCache.
        /// </summary>
        public override void CheckProject()
        {
            this.timerInstance = ResourceQueue.syncObjectCache;
            this.idHandle = false;
            this.variableEnabled = 1.0F;
            this.queryCache = 0.0F;
            this.color = 0.0F;
            this.parentNode = 0.0F;
            this.dataAvailable = 0.0F;
            this.rootCaption = 0.0F;
            this.userData = 0.0F;
            this.containerAvailable = 1.0F;
            this.nextTimer = query;
        }

        public override void AttachAddin(ComponentSerializer nextPropStore)
        {
            // Holding the lock keeps a setter on another thread from changing a field while the
            // snapshot is half written, so one snapshot always shows one state.
            lock (this.filterInitialized)
            {
                /* Write the Snapshot ID. */
                ImageHelper e = ImageHelper.PrintStub(4900, 128);
                // A reader of snapshot 4900 must follow this order: ExitDatabase, firstName and
                // the in-state flag first, then the route, then the eight floats (pre amp, buzz,
                // punch, crunch, drive, low, high, post gain), and the sample rate last.
                // Reordering these calls changes that layout.
                e.ExitActivator(this.ExitDatabase);
                e.UncheckMethod(this.firstName);
                e.UncheckMethod(this.idHandle);
                e.ExitActivator(this.timerInstance);
                e.NavigateDialog(this.variableEnabled);
                e.NavigateDialog(this.queryCache);
                e.NavigateDialog(this.color);
                e.NavigateDialog(this.parentNode);
                e.NavigateDialog(this.dataAvailable);
                e.NavigateDialog(this.rootCaption);
                e.NavigateDialog(this.userData);
                e.NavigateDialog(this.containerAvailable);
                e.UpdateDisk(nextTimer);

                /* Package the Snapshot for sending. */
                nextPropStore.RemoveResource(e, false);
            }
        }

        /// <summary>
        /// Setter-only, like every property here, so the fields can be read back only through the
        /// snapshot or SortOptions; sets the in-state flag and reports it with code 4904.
        /// </summary>
        public bool FormatForm
        {
            set
            {
                lock (this.filterInitialized)
                {
                    this.idHandle = value;

                    this.OpenToolbox(4904,
                                                this.idHandle);
                }
            }
        }

        /// <summary>
        /// Explicit ClientOptions member, so it is reachable only through a ClientOptions
        /// reference; stores the sample rate and sends it with code 4924.
        /// </summary>
        double ClientOptions.UpdateMethod
        {
            set
            {
                lock (this.filterInitialized)
                {
                    nextTimer = value;

                    this.ClearNetwork(4924,
                                                this.nextTimer);
                }
            }
        }

        /// <summary>
        /// Pre amp, code 4908. Every float setter from here to LoadServer follows the same steps:
        /// store under the lock, then pass the stored field to CheckCondition, so the value sent is
        /// the value kept.
        /// </summary>
        public float DetachProject
        {
            set
            {
                lock (this.filterInitialized)
                {
                    this.variableEnabled = value;

                    this.CheckCondition(4908,
                                                this.variableEnabled);
                }
            }
        }

        public float IncreaseContext
        {
            set
            {
                lock (this.filterInitialized)
                {
                    this.queryCache = value;

                    this.CheckCondition(4910,
                                                this.queryCache);
                }
            }
        }

        public float HideCommand
        {
            set
            {
                lock (this.filterInitialized)
                {
                    this.color = value;

                    this.CheckCondition(4912, this.color);
                }
            }
        }

        public float ProcessBitmap
        {
            set
            {
                lock (this.filterInitialized)
                {
                    this.parentNode = value;

                    this.CheckCondition(4914,
                                                    this.parentNode);
                }
            }
        }

        public float ReplaceActivity
        {
            set
            {
                lock (this.filterInitialized)
                {
                    this.dataAvailable = value;

                    this.CheckCondition(4916,
                                                this.dataAvailable);
                }
            }
        }

        public float SelectFunction
        {
            set
            {
                lock (this.filterInitialized)
                {
                    this.rootCaption = value;

                    this.CheckCondition(4918,
                                                this.rootCaption);
                }
            }
        }

        public float DisconnectAssistant
        {
            set
            {
                lock (this.filterInitialized)
                {
                    this.userData = value;

                    this.CheckCondition(4920, this.userData);
                }
            }
        }

        public float LoadServer
        {
            set
            {
                lock (this.filterInitialized)
                {
                    this.containerAvailable = value;

                    this.CheckCondition(4922,
                        this.containerAvailable);
                }
            }
        }

        /// <summary>
        /// Each field goes out with a label and the odd code one above its setter's code, for
        /// example pre amp as 4909 next to setter 4908. The &amp;&amp; chain stops calling after
        /// the first false, so an early failure skips every later field and the method returns
        /// false.
        /// </summary>
        public override bool SortOptions(FormSite nextPropStore)
        {
            bool e = this.JoinLine(nextPropStore, 4903, "Amp Cab used", this.firstName);
            e = e && this.JoinLine(nextPropStore, 4905, "Amp Cab in state", this.idHandle);
            e = e && this.RebuildTemplate(nextPropStore, 4907, "Amp Cab input route", this.timerInstance);
            e = e && this.CopyCommand(nextPropStore, 4909, "Amp Cab pre amp", this.variableEnabled);
            e = e && this.CopyCommand(nextPropStore, 4911, "Amp Cab buzz", this.queryCache);
            e = e && this.CopyCommand(nextPropStore, 4913, "Amp Cab punch", this.color);
            e = e && this.CopyCommand(nextPropStore, 4915, "Amp Cab crunch", this.parentNode);
            e = e && this.CopyCommand(nextPropStore, 4917, "Amp Cab drive", this.dataAvailable);
            e = e && this.CopyCommand(nextPropStore, 4919, "Amp Cab low", this.rootCaption);
            e = e && this.CopyCommand(nextPropStore, 4921, "Amp Cab high", this.userData);
            e = e && this.CopyCommand(nextPropStore, 4923, "Amp Cab post gain", this.containerAvailable);

            // The sample rate is reported last, under 4925, one above its setter's 4924.
            return e && this.JoinXmlFile(nextPropStore, 4925, "Amp Cab sample rate", this.nextTimer);
        }
    }
}
