/*
 * Internal enumeration of two named values, numbered zero and one.
 */
namespace Project
{
    using PRIRORA.ProjectLib;
    using PRIRORA.UtilsLib;

    enum PluginDesignerServerLayout
    {
        nextPropStore,   
        syncObjectCache,   
    }
}
