namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Helper functions around the StudioMonitorSource enum.
    /// </summary>
    public static class StudioMonitorSourceHelpers
    {
        /// <summary>
        /// Function returns the correspondong Aux channels for a given StudioMonitorSource, if exists.
        /// Otherwise, returns false, resp. -1, if StudioMonitorSource is unkown.
        /// </summary>
        public static bool GetSourceAuxRegulars(this StudioMonitorSource studioMonitorSource,
                                                out int firstAuxRegular,
                                                out int secondAuxRegular) {
            bool ret = true;
            switch(studioMonitorSource) {
                case StudioMonitorSource.Aux_1_2:
                  firstAuxRegular = 1; secondAuxRegular = 2;
                  break;
                case StudioMonitorSource.Aux_3_4:
                    firstAuxRegular = 3; secondAuxRegular = 4;
                    break;
                case StudioMonitorSource.Aux_5_6:
                    firstAuxRegular = 5; secondAuxRegular = 6;
                    break;
                default:
                    firstAuxRegular = -1; secondAuxRegular = -1;
                    ret = false;
                    break;
            }
            return ret;
        }
    }
}
