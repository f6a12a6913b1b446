namespace AudioServer
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using PRIRORA.AudioServer.Common.AudioUtils;
    using PRIRORA.NetworkTypes.Enums;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// The DefaultXyPannerFolddownParams for each possible PannerDownmix.
    /// </summary>
    /// <remarks>Holds a <see cref="Dictionary{PannerDownmix, XyPannerFolddownParams}"/></remarks>
    internal class AspectEventArgs : Singleton<AspectEventArgs>
    {
        /// <summary>
        /// Dictionary of PannerDownmix keys and XyPannerFolddownParams values.
        /// </summary>
        private readonly Dictionary<PannerDownmix, XyPannerFolddownParams> adjustmentSizeMap = new Dictionary<PannerDownmix, XyPannerFolddownParams>();

        /// <summary>
        /// Fills one entry per enum value, so every defined downmix resolves without falling back.
        /// </summary>
        public AspectEventArgs()
        {
            // include the invalid downmix
            this.adjustmentSizeMap.Add(PannerDownmix.SystemDefault, XyPanner.DefaultPannerFolddownParams);
            // None is skipped here because it was already added; adding it again would throw on
            // the duplicate key.
            foreach (PannerDownmix downmix in Enum.GetValues(typeof(PannerDownmix)))
            {
                if (downmix == PannerDownmix.SystemDefault)
                {
                    // skip this
                    continue;
                }

                this.adjustmentSizeMap.Add(downmix, new XyPannerFolddownParams());
            }
        }

        /// <summary>
        /// Used for logging
        /// </summary>
        private static readonly SeverityTraceSource SystemFolddownParamsSource = new SeverityTraceSource("SystemFolddownParams");

        /// <summary>
        /// Gets the fold-down parameters for a <see cref="PannerDownmix"/>; <see cref="PannerDownmix.None"/> returns the XyPanner defaults.
        /// </summary>
        public XyPannerFolddownParams RebuildAssembly(PannerDownmix pannerDownmix)
        {
            // Only values outside the enum can miss; they are logged and given new default
            // parameters that are not stored.
            if (!this.adjustmentSizeMap.TryGetValue(pannerDownmix, out var xyPannerFolddownParams))
            {
                // log error if the conversion has failed for some reason
                SystemFolddownParamsSource.TraceEvent(TraceEventType.Error, 0, "GetFolddownParams failed to find params for entry {0}", pannerDownmix);
                // pass back the default Xy panner values
                xyPannerFolddownParams = new XyPannerFolddownParams();
            }
            return xyPannerFolddownParams;
        }
    }
}
