/*
 * Declares a two-method contract that RegistryProvider.ToggleDatabase receives. Both methods share
 * the leading AssignerRegularity, int and AutoSection arguments and differ in their trailing
 * parameters.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib {
    public interface BitmapDictionary {
        void BatchBuildTemplate(AssignerRegularity queryID, int activeFont, AutoSection sessionCache, RegistryProvider uriHandle, PRIRORA.GenericFunctionLib.TransitionStyle pathCache);

        void SortPlugin(AssignerRegularity queryID, int activeFont, AutoSection sessionCache, PRIRORA.GenericFunctionLib.TransitionStyle uriHandle, double pathCache);
    }
}
