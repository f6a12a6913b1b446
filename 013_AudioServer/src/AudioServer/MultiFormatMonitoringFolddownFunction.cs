using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using System.Diagnostics;

namespace AudioServer
{
    /// <summary>
    /// Multi-Format-Monitoring Folddown function
    /// <para>
    ///     This function selects the folddown method that is to be applied. A method is 
    ///     also known as 'downmix'.
    /// </para>
    /// <para>
    ///     Downmixing the input signal 5.1-surround, LCRS, or any stereo source down to
    ///     stereo is known as 'folding'. The individual signal contributions of the
    ///     contributing input channels to the output mix can be varied within a wide
    ///     range in order to emulate the downmix behaviour of the targeted delivery
    ///     format, e.g. Dolby(R), DTS(R)...
    /// </para>
    /// </summary>
    class MultiFormatMonitoringFolddownFunction : EnumGenericFunction<PannerDownmix>
    {
        /// <summary>
        /// Labels for the assigned surface control, one per offered folddown choice.
        /// </summary>
        static readonly string[] MfmFolddownTypes = new string[] { "Fold", "LR Folddown" };

        /// <summary>
        /// Fold is the value used until a snapshot or linked group sets another.
        /// </summary>
        static readonly EnumValueEventArgs<PannerDownmix> defaultValue =
            EnumValueEventArgs<PannerDownmix>.GetEnumValueEventArgs(PannerDownmix.SystemDefault);

        public MultiFormatMonitoringFolddownFunction(string name, AssignerRegularity controlType, int assignerNumber, int subAssignerNumber,
            EditorHelper editorHelper)
            : base(defaultValue, null, false)
        {
            _editorHelper = editorHelper;

            // Adds surface assignment as a large step slider, snapshot storage in the editor's
            // auto section, and master/slave group linking.
            SetFunctions(
                new EnumGenericAssignerFunction<PannerDownmix>(name, controlType, assignerNumber, subAssignerNumber,
                    MfmFolddownTypes, this, DisplayAs.DisplayAsEnum),
                new SnapshotStorageGenericStorage(this, editorHelper.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this)
                );
        }
     
        readonly EditorHelper _editorHelper;

        protected override void UpdateHardware()
        {
            EditorHelper.nameToken.TraceEvent(TraceEventType.Verbose, 0, "MultiFormatMonitoringFolddownFunction: Update Hardware called with value {0}", CurrentEnumValue);
            // Every value change rebuilds the monitoring view from a fresh database search, so the
            // new folddown shows at once.
            _editorHelper.UpdateView(_editorHelper.SearchDatabase());
        }
    }
}
