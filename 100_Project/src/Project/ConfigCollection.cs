/*
 * A five-value enumeration. SymbolSet.UncheckAddin acts only on results whose ExecStatus is
 * idInstance.
 */
namespace Project
{
    public enum ConfigCollection
    {
        childHandler,
        sessionPosition,
        idInstance,
        userDataAvailable,
        containerInstance
    }
}
