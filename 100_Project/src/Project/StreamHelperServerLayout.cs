/*
 * Adds a popup flag and message to the wrapped-command arguments. ToString appends them with no
 * separator, for example "...msg='x'popup=True popMsg=".
 */
namespace Project
{
    public class StreamHelperServerLayout : NodeSerializerServerLayout
    {
        public StreamHelperServerLayout(RegistryProviderServerLayout data, bool showPopup, string popupMessage)
            : base(data)
        {
            ShowPopup = showPopup;
            PopupMessage = popupMessage;
        }
        
        public bool ShowPopup { get; private set; }
        public string PopupMessage { get; private set; }

        public override string ToString()
        {
            return base.ToString() + string.Format("popup={0} popMsg={1}", ShowPopup, PopupMessage);
        }
    }
}
