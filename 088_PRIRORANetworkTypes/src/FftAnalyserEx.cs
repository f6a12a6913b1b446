/*
 * Extension method that classifies an overlay controller type: None and Path give false, and every
 * other value gives true.
 */
namespace PRIRORA.NetworkTypes
{
    public static class FftAnalyserEx
    {
        public static bool IsControllerFxRackType(this FftOverlayControllerType type)
        {
            switch (type)
            {
                case FftOverlayControllerType.None:
                case FftOverlayControllerType.Path:
                    return false;

                default:
                    return true;
            }
        }
    }
}
