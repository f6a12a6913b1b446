/*
 * Groups five public integer constants in one class; two pairs share values, 8 and 0xa.
 */
namespace PRIRORA.UIConfig
{
    public class OptionsEditorPaneSite
    {
        public const int childHandler = 0xC;
        public const int sessionPosition = 8;
        public const int idInstance = 0xa;
        public const int userDataAvailable = 8;
        public const int containerInstance = 0xa;
    }
}
