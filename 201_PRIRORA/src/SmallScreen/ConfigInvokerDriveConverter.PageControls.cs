/*
 * Builds three named control groups for this partial converter class: page visibility flags, home
 * favourite controls and one recall entry per mute group. Each builder passes a fixed name to
 * GenerateDomain, wraps the result in a new ControlGroup and adds control names to it. The first
 * two builders add fixed lists of names. The mute group builder adds one indexed entry for each
 * count up to outputCollection.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;

namespace SmallScreen
{
    /// <summary>
    ///     Control assigner groups for page visibility, home favourites and mute group recall.
    /// </summary>
    internal partial class ConfigInvokerDriveConverter : GroupBuilder
    {
        /// <summary>
        /// Collects the input view flags and every PanelButtons selection flag under the
        /// PageVisibility domain, twenty names in a fixed order.
        /// </summary>
        private void BuildPageVisibilityGroup()
        {
            ControlGroup group = new ControlGroup(GenerateDomain("PageVisibility"));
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

        /// <summary>
        /// Puts the home channel select together with the favourite go, channel and per-view
        /// favourite controls under the Favourites domain.
        /// </summary>
        private void BuildFavouritesGroup()
        {
            ControlGroup group = new ControlGroup(GenerateDomain("Favourites"));
            group.AddControl("Home.Select.Channel");
            group.AddControl("Home.Favourite.Go");
            group.AddControl("Home.Favourite.Channel");
            group.AddControl("Home.Favourite.KeypadButtons");
            group.AddControl("Home.Favourite.UserButtons");
            group.AddControl("Home.Favourite.MuteGroups");
            group.AddControl("Home.Favourite.Automation");
        }

        private void BuildMuteGroupViewGroup()
        {
            ControlGroup group = new ControlGroup(GenerateDomain("MGView"));
            // Indices run from 1 through outputCollection inclusive, so a value of 4 adds entries
            // 1, 2, 3 and 4, while zero or a negative value adds none.
            for (int muteGroup = 1; muteGroup <= outputCollection; muteGroup++)
            {
                // Every pass adds the same control name, and only the trailing index argument
                // tells the entries apart.
                group.AddControl("MuteGroupRecall", null, null, muteGroup);
            }
        }
    }
}
