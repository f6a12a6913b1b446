/*
 * Declares three public interfaces; each lists members an implementing type must supply, with no
 * behavior.
 */
namespace PRIRORA.UtilsLib
{
    public interface DialogOptions
    {
        void Free();
        void Reset();
    }

    public interface DriveProvider
    {
        object DeepClone();
    }

    public interface OptionsToken
    {
        bool DetachPane();
        void ShowXmlFile();
    }
}
