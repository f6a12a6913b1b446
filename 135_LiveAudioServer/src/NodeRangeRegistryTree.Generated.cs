/*
 * Builds a pair of GPI link functions, one mute and one dim, for every GPI node index. Both start
 * false and both can be marked invalid at construction. NodeOptionsRegistryTree creates and owns
 * the pairs and hides or shows all of them from the broadcast solo mode carried by a menu event.
 * GPI numbers come from the index, for example index 3 gives mute GPI 6 and dim GPI 5.
 */
using AudioServer;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System;
using System.Collections.Generic;

namespace LiveAudioServer
{
    public sealed class ReferenceServiceRegistryTree : BitmapInvoker
    {
        /// <summary>
        /// The dim link uses function ID "FaderDim" and control "SoloGpiDimLink" at this GPI node
        /// index; its labels are "GLNK" and "Link to GPI " followed by the number, for example
        /// "Link to GPI 5".
        /// </summary>
        public ReferenceServiceRegistryTree(int index, bool valid, ushort gpiNumber) : base(InitialValue, new NetworkFunctionId("FaderDim", AssignerRegularity.GpiNode, index, 0), gpiNumber)
        {
            base.PrintFunction(new ControlTypeRegistryTree("SoloGpiDimLink", AssignerRegularity.GpiNode, index, 0, new string[]{"GLNK", "Link to GPI " + gpiNumber}, this), new ClientStreamRegistryTree(this, GenericStorageProjectItemType.LiveAudioServer), new ToolboxOptionsRegistryTree(this));
            // When not valid, the tracked value is cast and marked invalid; the cast throws if
            // TrackValue is not a DisableableAssignerFunction.
            if(!(valid))
            {
                ((DisableableAssignerFunction)TrackValue).SetValidity(false);
            }
        }

        private static readonly BoolValueEventArgs InitialValue = BoolValueEventArgs.False;
    }
    public class NodeOptionsRegistryTree
    {
        public NodeOptionsRegistryTree(bool valid)
        {
            // Walks the GPI node index range inclusively from its minimum to its maximum, so both
            // ends get a pair.
            for(var index = (int)AssignerRegularityHelper.Min(AssignerRegularity.GpiNode); index <= (int)AssignerRegularityHelper.Max(AssignerRegularity.GpiNode); index++)
            {
                // Mute gets the even number and is added before dim for each index.
                this.functions.Add(new GroupManagerRegistryTree(index, valid, (ushort)(index * 2)));
                this.functions.Add(new ReferenceServiceRegistryTree(index, valid, (ushort)(index * 2 - 1)));
            }
        }
        public void TestStream(object sender, EventArgs e)
        {
            // Events whose arguments are not a MenuItemTable are ignored.
            var menuItemTable = e as PluginInvoker.MenuItemTable;
            if(menuItemTable == null)
            {
                return;
            }
            foreach(var item in this.functions)
            {
                // Every owned function gets the same solo-mode value.
                item.HideView(menuItemTable.InBroadcastSoloMode);
            }
        }
        private readonly List<BitmapInvoker> functions = new List<BitmapInvoker>();
    }
    public sealed class GroupManagerRegistryTree : BitmapInvoker
    {
        /// <summary>
        /// Mirrors the dim link with function ID "FaderMute" and control "SoloGpiMuteLink"; for
        /// index 2 the label reads "Link to GPI 4".
        /// </summary>
        public GroupManagerRegistryTree(int index, bool valid, ushort gpiNumber) : base(InitialValue, new NetworkFunctionId("FaderMute", AssignerRegularity.GpiNode, index, 0), gpiNumber)
        {
            base.PrintFunction(new ControlTypeRegistryTree("SoloGpiMuteLink", AssignerRegularity.GpiNode, index, 0, new string[]{"GLNK", "Link to GPI " + gpiNumber}, this), new ClientStreamRegistryTree(this, GenericStorageProjectItemType.LiveAudioServer), new ToolboxOptionsRegistryTree(this));
            if(!(valid))
            {
                ((DisableableAssignerFunction)TrackValue).SetValidity(false);
            }
        }

        private static readonly BoolValueEventArgs InitialValue = BoolValueEventArgs.False;
    }
}
