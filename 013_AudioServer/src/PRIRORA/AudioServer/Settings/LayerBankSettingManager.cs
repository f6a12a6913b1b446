using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.Settings
{
    /// <summary>
    /// Creates the layer bank setting function ("LayerBankSetting") of every bay: the layer and bank
    /// the bay shows, stored with the snapshots.
    /// </summary>
    public class LayerBankSettingManager : Singleton<LayerBankSettingManager>
    {
        public void Init()
        {
            for (int bay = AssignerRegularity.PerBay.Min(); bay <= AssignerRegularity.PerBay.Max(); bay++)
            {
                new LayerBankSettingFunction("LayerBankSetting", AssignerRegularity.PerBay, bay, 0, new LayerBankEventArgs());
            }
        }
    }
}
