/*
 * Holds one folddown parameter set for each PannerDownmix value for the whole process. The
 * constructor maps SystemDefault to XyPanner's default parameters and every other enum value to a
 * new default-constructed set. As a result, lookups by any defined enum value find an entry.
 */
namespace AudioServer
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using PRIRORA.AudioServer.Common.AudioUtils;
    using PRIRORA.NetworkTypes.Enums;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    class TemplateScope : Singleton<TemplateScope>
    {
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("SystemFolddownParams");

        private readonly Dictionary<PannerDownmix, XyPannerFolddownParams> folddownParams = new Dictionary<PannerDownmix, XyPannerFolddownParams>();

        public TemplateScope()
        {
            // SystemDefault is added first and then skipped in the loop, so Add never meets a
            // duplicate key.
            folddownParams.Add(PannerDownmix.SystemDefault, XyPanner.DefaultPannerFolddownParams);
            foreach (PannerDownmix pannerDownmix in Enum.GetValues(typeof(PannerDownmix)))
            {
                if (pannerDownmix != PannerDownmix.SystemDefault)
                {
                    folddownParams.Add(pannerDownmix, new XyPannerFolddownParams());
                }
            }
        }

        /// <summary>
        /// A value outside the enum, such as an integer cast to PannerDownmix, has no entry. The
        /// error is traced, and a fresh set is returned without being stored.
        /// </summary>
        public XyPannerFolddownParams UncheckStore(PannerDownmix downmix)
        {
            XyPannerFolddownParams result;
            if (!folddownParams.TryGetValue(downmix, out result))
            {
                Log.TraceEvent(TraceEventType.Error, 0, "GetFolddownParams failed to find params for entry {0}", downmix);
                result = new XyPannerFolddownParams();
            }
            return result;
        }
    }
}
