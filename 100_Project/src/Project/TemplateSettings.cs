/*
 * A four-value enumeration. SymbolSet.UncheckAddin acts only on results whose State is
 * userDataAvailable.
 */
namespace Project
{
    public enum TemplateSettings
    {

        childHandler,
        sessionPosition,
        idInstance,
        userDataAvailable
    }
}
