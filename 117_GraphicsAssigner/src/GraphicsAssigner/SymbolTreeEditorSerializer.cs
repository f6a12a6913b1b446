/*
 * Represents one soft key by pairing a select control and an output function, both built from the
 * same FunctionId and holding a reference back to this key. Prepare data reaching the select
 * control goes through DisconnectPage into the output function; LED displays reaching the select
 * control come back through ViewServer, which sends them out on the output function; switch input
 * on the output function comes through ConnectDatabase to the group's manager. Keys sort by their
 * group's DisconnectPage value, then by soft-key index.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    class SymbolTreeEditorSerializer : System.IComparable<SymbolTreeEditorSerializer>
    {
        private readonly DockingPaneTokenEditorSerializer outputFunction;

        private readonly TextFileTokenEditorSerializer selectControl;

        private readonly MethodInfoEditorSerializer group;

        private readonly int softKeyIndex;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="functionId"></param>
        /// <param name="mainAssigner"></param>
        /// <param name="group"></param>
        public SymbolTreeEditorSerializer(FunctionId functionId, int mainAssigner, MethodInfoEditorSerializer group)
        {
            this.group = group;

            // Calculate sKey number;
            int keys_base = AssignerRegularityHelper.ToIndex(AssignerRegularity.PerBay, mainAssigner) * 12 + 1;
            // Each PerBay index owns a block of 12 Regular numbers starting one above its base, so
            // if ToIndex returned 2, keys_base is 25 and a Regular of 27 gives index 2.
            this.softKeyIndex = functionId.Regular - keys_base;

            this.selectControl = new TextFileTokenEditorSerializer(functionId, this);
            this.outputFunction = new DockingPaneTokenEditorSerializer(functionId, this);
        }

        public MethodInfoEditorSerializer Group
        {
            get
            {
                return group;
            }
        }

        public TextFileTokenEditorSerializer LoadMenu
        {
            get
            {
                return selectControl;
            }
        }

        public bool GenerateAssembly
        {
            get
            {
                return selectControl.IsOn;
            }
        }

        public void DisconnectPage(PrepareEventArgs prepareData)
        {
            outputFunction.AddActivity(prepareData);
        }

        /// <summary>
        /// Output the graphic - assigned to the output function feature
        /// </summary>
        /// <param name="value"></param>
        public void ViewServer(ValueEventArgs value)
        {
            outputFunction.SendToDisplays(value);

            if (Group.Manager.CloseBookmark && GenerateAssembly)
            {
                // Only when the manager's CloseBookmark flag is set and the select control is lit
                // does this key report its index as the selected one.
                Group.Manager.SelectedIndexFunction.SearchMenu = this.softKeyIndex;
            }
        }

        public void ConnectDatabase(ValueEventArgs input)
        {
            var value = input as SwitchValueEventArgs;

            if (value != null)
            {
                Group.Manager.QuoteResource(this, value);
            }
        }

        public void CloseBookmark(SwitchValueEventArgs switchValue)
        {
            if (selectControl != null)
            {
                selectControl.Send(switchValue);
            }
        }

        public int CompareTo(SymbolTreeEditorSerializer other)
        {
            int group_sort = Group.DisconnectPage.CompareTo(other.Group.DisconnectPage);
            return group_sort == 0 ? this.softKeyIndex.CompareTo(other.softKeyIndex) : group_sort;
        }
    }
}
