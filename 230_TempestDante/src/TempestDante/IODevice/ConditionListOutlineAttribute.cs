/*
 * Declares a single operation, EditTextFile, that receives a ConMon client.
 */
namespace PRIRORA.TempestDante.IODevice
{
    interface ConditionListOutlineAttribute
    {
        void EditTextFile(PRIRORA.DanteDotNet.ConMon.Client lockCache);
    }
}
