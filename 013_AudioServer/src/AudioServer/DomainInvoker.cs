/*
 * Turns a boolean switch into a choice of panner folddown parameters and serves those parameters
 * to pan sections. The constructor finds the pan sections in the path's pan block and bus-routing
 * block and registers this object as their parameter provider, then wires a switch assigner,
 * showfile storage and master/slave grouping. When a value is applied, UpdateHardware picks the
 * alternate or system-default downmix, fetches the matching parameter object from the
 * TemplateScope singleton and moves its subscription to it. A new object, or a change reported by
 * the current one, is passed on through both events in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    class DomainInvoker : BoolGenericFunction, IProvidesXyPannerFolddownParams
    {
        #region Member Variables
        #region Private
        /// <summary>
        /// Default false, so the system-default downmix is chosen until the switch is changed.
        /// </summary>
        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;
        /// <summary>
        /// Parameter object that the interface getters forward to; it stays null until
        /// UpdateHardware first assigns it, so the getters need that call to have run.
        /// </summary>
        private XyPannerFolddownParams _curPannerXyFolddownParams;
        private static readonly string[] _existingValues = new string[] {"AFld", "Alt Fold", "Alt Folddown", "Use Alt Folddown"};
        #endregion
        #endregion

        #region Events
        public event EventHandler FolddownParamsChanged;
        public event EventHandler FolddownParamsChangedAndApplied;
        #endregion

        #region Constructors

        public DomainInvoker(string token, AssignerRegularity assignerRegularity, int assignerOffset,
            int customOrder, Path curCanvas)
            : base(DefaultValue, false)
        {
            FindComponent(curCanvas);

            SetFunctions(
                new SwitchGenericAssignerFunction(token, assignerRegularity, assignerOffset, customOrder,
                    _existingValues,
                    this),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.PanningSetup),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        #endregion

        #region Private Methods

        private void SaveAspect()
        {
            //Fire FolddownParamsChanged so anything else updates properly
            FolddownParamsChanged?.Invoke(this, EventArgs.Empty);
            //And then update device and fire event
            FolddownParamsChangedAndApplied?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Collects sections from up to two blocks: the pan block's single section, and both
        /// section collections of the bus-routing block when it is a DirectoryContext. A missing
        /// block, or one of another type, is skipped, so a path with neither registers no section.
        /// </summary>
        private void FindComponent(Path curCanvas)
        {
            var psList = new List<PanSection>();
            var ptype = curCanvas.GetProcessingBlock(Path.ProcessingBlockType.PanBlock) as PanProcessingBlock;
            if (ptype != null)
            {
                psList.Add(ptype.PanSection);
            }

            var ftype = curCanvas.GetProcessingBlock(Path.ProcessingBlockType.BusRoutingBlock) as DirectoryContext;
            if (ftype != null)
            {
                psList.AddRange(ftype.FormatTeltanex);
                psList.AddRange(ftype.SaveImage);
            }

            foreach (var ps in psList)
            {
                ps.SetPannerXyFolddownParams(this);
            }
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Example: a true value selects PannerDownmix.Alternate; if the store returns the object
        /// already held, nothing is re-subscribed and no event fires, so applying the same value
        /// again stays quiet.
        /// </summary>
        protected override void UpdateHardware()
        {
            var downmixType = CurrentBoolValue.BoolValue ? PannerDownmix.Alternate : PannerDownmix.SystemDefault;
            var curPannerXyFolddownParams = Singleton<TemplateScope>.Instance.UncheckStore(downmixType);

            //If it returns the same object it wont re-set parameters
            if (curPannerXyFolddownParams != _curPannerXyFolddownParams)
            {
                //Remove event handler from existing class if we have one
                if (_curPannerXyFolddownParams != null)
                {
                    // Unsubscribing the old object keeps its later changes from firing this
                    // object's events once the getters no longer read it.
                    _curPannerXyFolddownParams.FolddownParamsChanged -= OpenAssembly;
                }

                _curPannerXyFolddownParams = curPannerXyFolddownParams;
                //Add event handler so we get told when the parameters changed.
                curPannerXyFolddownParams.FolddownParamsChanged += OpenAssembly;

                //Fire event to say new params were set
                SaveAspect();
            }
        }

        /// <summary>
        /// Relays a change inside the current parameter object, so listeners see the same two-event
        /// sequence as when the object itself is swapped.
        /// </summary>
        private void OpenAssembly(object sender, EventArgs e)
        {
            //Pass this event on to the objects that subscribed to this object's events.
            SaveAspect();
        }
        #endregion

        #region IProvidesXyPannerFolddownParams Implementation
        /// <summary>
        /// Each getter reads the current parameter object, so the gains follow whichever downmix
        /// was last applied.
        /// </summary>
        double IProvidesXyPannerFolddownParams.CentreGain
        {
            get { return _curPannerXyFolddownParams.CentreGain; }
        }
        double IProvidesXyPannerFolddownParams.SurroundGain
        {
            get { return _curPannerXyFolddownParams.SurroundGain; }
        }
        double IProvidesXyPannerFolddownParams.SideToFrontGain
        {
            get { return _curPannerXyFolddownParams.SideToFrontGain; }
        }
        double IProvidesXyPannerFolddownParams.SideToRearGain
        {
            get { return _curPannerXyFolddownParams.SideToRearGain; }
        }
        double IProvidesXyPannerFolddownParams.TopGain
        {
            get { return _curPannerXyFolddownParams.TopGain; }
        }
        double IProvidesXyPannerFolddownParams.SurroundFolddownOverallGain
        {
            get { return _curPannerXyFolddownParams.SurroundFolddownOverallGain; }
        }
        double IProvidesXyPannerFolddownParams.StereoFolddownOverallGain
        {
            get { return _curPannerXyFolddownParams.StereoFolddownOverallGain; }
        }
        #endregion
    }
}
