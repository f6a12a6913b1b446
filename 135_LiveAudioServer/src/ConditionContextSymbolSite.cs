/*
 * Declares a one-method internal contract whose implementers receive a dictionary and a converter.
 */
namespace LiveAudioServer
{
    internal interface ConditionContextSymbolSite
    {
        #region Methods

        void UnregisterXmlFile(ServerDictionarySymbolSite dictionary, ToolboxConverterSymbolSite converter);

        #endregion
    }
}
