/*
 * Builds three control groups, each created from what EnableBitmap returns for a name, and fills
 * each with control names in a fixed order. The first covers input visibility and panel-button
 * selection states, the second home favourites, and the third one indexed mute-group recall
 * control per index up to categoryList.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerGroups;
using PRIRORA.Severity;
using SmallScreen.Shared.Routing;

namespace SmallScreen
{
    partial class EditorDictionaryActivityQueue : GroupBuilder
    {
        void RegisterReference()
        {
            // Puts the two input visibility flags together with the PanelButtons selection flags,
            // one per panel view, under PageVisibility.
            ControlGroup group = new ControlGroup(EnableBitmap("PageVisibility"));
            group.AddControl("InputTBVisible");
            group.AddControl("InputSoloChanVisible");
            group.AddControl("PanelButtons.MuteGroupsViewSelected");
            group.AddControl("PanelButtons.UserButtonsViewSelected");
            group.AddControl("PanelButtons.KeypadButtonsViewSelected");
            group.AddControl("PanelButtons.AutomationSelected");
            group.AddControl("PanelButtons.HomeSelected");
            group.AddControl("PanelButtons.EQSelected");
            group.AddControl("PanelButtons.Dynamics1Selected");
            group.AddControl("PanelButtons.TimeSelected");
            group.AddControl("PanelButtons.PanSelected");
            group.AddControl("PanelButtons.InputSelected");
            group.AddControl("PanelButtons.VcaMgSelected");
            group.AddControl("PanelButtons.FaderSelected");
            group.AddControl("PanelButtons.PathConfigSelected");
            group.AddControl("PanelButtons.AuxSelected");
            group.AddControl("PanelButtons.StemSelected");
            group.AddControl("PanelButtons.MasterSelected");
            group.AddControl("PanelButtons.InsertASelected");
            group.AddControl("PanelButtons.InsertBSelected");
        }

        void QuoteWindow()
        {
            // Holds a channel select, a go control and one favourite entry for each of several
            // home views.
            ControlGroup group = new ControlGroup(EnableBitmap("Favourites"));
            group.AddControl("Home.Select.Channel");
            group.AddControl("Home.Favourite.Go");
            group.AddControl("Home.Favourite.Channel");
            group.AddControl("Home.Favourite.KeypadButtons");
            group.AddControl("Home.Favourite.UserButtons");
            group.AddControl("Home.Favourite.MuteGroups");
            group.AddControl("Home.Favourite.Automation");
        }

        void CopyRegistry()
        {
            // Indices run from 1 to categoryList inclusive: with categoryList 4 the controls get
            // indices 1, 2, 3 and 4, and with zero or a negative value the group gets no controls.
            ControlGroup group = new ControlGroup(EnableBitmap("MGView"));

            /* one recall control per mute group */
            for (int index = 1; index <= categoryList; index ++)
            {
                // Every control shares one name, and only the fourth argument, the index, tells
                // them apart.
                group.AddControl("MuteGroupRecall", null, null, index);
            }
        }
    }
}
