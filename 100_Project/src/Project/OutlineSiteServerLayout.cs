/*
 * A DatabaseProviderServerLayout bound to ComponentType.Mixer through its base constructor. It
 * exposes a fixed list of seven page names, and it builds a ProjectEditorServerLayout for a given
 * view. The editor is paired with the audio server type from ConnectionUtilities.
 */
using System.Collections.Generic;

namespace Project
{
    public class OutlineSiteServerLayout : DatabaseProviderServerLayout
    {
        public OutlineSiteServerLayout()
            : base(PRIRORA.NetworkTypes.ComponentType.Mixer)
        {
        }

        /// <summary>
        /// Each read builds a new list, so a caller that changes the result does not change what
        /// later reads return.
        /// </summary>
        public override List<string> LoadPage
        {
            get
            {
                List<string> items = new List<string>();
                items.Add("Misc");
                items.Add("Layers");
                items.Add("MasterSelectedPath");
                items.Add("MasterFaderPath");
                items.Add("FocusFaderPath");
                items.Add("MonitorMode");
                items.Add("FocusLockMode");
                return items;
            }
        }

        public override TemplateTableServerLayout SearchPartition(NodeSettingsServerLayout item, MenuScopeServerLayout view)
        {
            // A new editor is created on every call, from the view and the current
            // MyAudioServerType value, so results are never shared between calls.
            return new ProjectEditorServerLayout(view, PRIRORA.NetworkConnectionManagerLib.ConnectionUtilities.MyAudioServerType());
        }

        public override void DeployIcon(MenuScopeServerLayout item)
        {
        }
    }
}
