/*
 * Holds the current audio Format for one monitor section category and acts as its own leg
 * labeller. The leg count is the format's component count, and the labels come from the format's
 * components. Each change of format raises NumLegsChanged with the Rebuilt style. With no format
 * there are zero legs and the format label is empty.
 */
using System;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.IO;

namespace AudioServer
{
    internal class ContextConverter : ILabelsFormat, IHasLegs
    {
        #region Public

        public ContextConverter(MonitorSectionFormatCategory formatCategory)
        {
            _formatCategory = formatCategory;
        }

        public MonitorSectionFormatCategory FormatCategory { get
        {
            return _formatCategory;
        } }


        /// <summary>
        /// Set this property to NULL to clear the converter
        /// </summary>
        public Format AllocatePackage
        {
            get
            {
                return _format;
            }
            set
            {
                // Assigning the format already held raises nothing, so listeners only hear about
                // real changes.
                if (_format != value)
                {
                    _format = value;

                    // The event carries the new leg count, so clearing to null reports 0 legs.
                    NotifyHasLegsChanged(LegsConfigChangeStyle.Rebuilt);
                }
            }
        }

        #endregion


        #region IHasLegs ============================================================================================


        public event EventHandler<LegsConfigChangeEventArgs> NumLegsChanged;

        /// <summary>
        /// The converter labels its own legs, so it returns itself.
        /// </summary>
        public ILabelsFormat FormatLabeller
        {
            get { return this; }
        }

        #endregion


        #region ILegLabeller  ======================================================================

        public string FormatLabel
        {
            get
            {
                Format format = AllocatePackage;

                return format != null ? format.DisplayName : string.Empty;
            }
        }

        public string[] ComponentLabels
        {
            get
            {
                return AllocateComponent(x => x.Label);
            }
        }

        public string[] ComponentFullLabels
        {
            get
            {
                return AllocateComponent(x => x.FullLabel);
            }
        }
        #endregion

        #region internal ============================================================================

        private void NotifyHasLegsChanged(LegsConfigChangeStyle changeStyle)
        {
            // Copying the delegate first keeps the null check and the call on the same handler
            // list if a subscriber detaches in between.
            var handler = NumLegsChanged;
            if (handler != null)
                handler(this, new LegsConfigChangeEventArgs(NumLegs(), changeStyle));
        }

        public int NumLegs()
        {
            return AllocatePackage != null ? AllocatePackage.NumComponents : 0;
        }

        private string[] AllocateComponent(Func<FormatComponent, string> func)
        {
            Format format = AllocatePackage;
            // When no format is set, the blank labels are sized by NumLegs, which is 0 in that
            // case.
            return format != null ? 
                FormatComponentLabeller.GetComponentLabels(format, func) :
                FormatComponentLabeller.GetBlankComponentLabels(NumLegs());
        }

        #endregion internal

        #region Member data ======================================================================

        private readonly MonitorSectionFormatCategory _formatCategory;
        private Format _format;

        #endregion
    }
}
