/*
 * Ties one select switch's control and display function together and routes values between them
 * and the group's manager. LED values from the control go to the display function, and a lit
 * switch can also set the selected-index menu. Switch input from the display goes to the manager's
 * IncreaseConnection, and FormatVector sends a switch value out through the control. Instances
 * sort by their group's InsertBuilder value first and then by position.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    internal class PathLoaderConditionSet : IComparable<PathLoaderConditionSet>
    {
        private readonly int _position;
        private readonly AssistantLayoutConditionSet _displayFunction;
        private readonly ImageTokenConditionSet _control;
        private readonly DiskSerializerConditionSet _group;

        public PathLoaderConditionSet(FunctionId id, int index, DiskSerializerConditionSet group)
        {
            _group = group;
            // Position is the regular measured from the start of a block of 12 regulars per index,
            // plus 1. If ToIndex gives 1, the offset is 13, so regular 15 becomes position 2.
            var offset = AssignerRegularityHelper.ToIndex(AssignerRegularity.PerConsole, index) * 12 + 1;
            _position = id.Regular - offset;

            // Both parts receive this as owner, so the group must already be set, because their
            // callbacks read Group.
            _control = new ImageTokenConditionSet(id, this);
            _displayFunction = new AssistantLayoutConditionSet(id, this);
        }
        public DiskSerializerConditionSet Group
        {
            get { return _group; }
        }

        public ImageTokenConditionSet OpenIcon
        {
            get { return _control; }
        }

        public bool GenerateToolbar
        {
            get { return _control.IsOn; }
        }

        public void InsertBuilder(PrepareEventArgs prepareArgs)
        {
            _displayFunction.CloneWindow(prepareArgs);
        }

        public void GenerateProject(ValueEventArgs value)
        {
            _displayFunction.SendToDisplays(value);
            // The selected index is updated only when the manager's FormatVector is true and this
            // switch's control is lit.
            if (Group.Manager.FormatVector && GenerateToolbar)
            {
                Group.Manager.SelectedIndexFunction.CheckMenu = _position;
            }
        }

        public void ResolveSymbol(ValueEventArgs value)
        {
            var switchValue = value as SwitchValueEventArgs;
            if (switchValue != null)
            {
                Group.Manager.IncreaseConnection(this, switchValue);
            }
        }

        public void FormatVector(SwitchValueEventArgs switchValue)
        {
            _control?.Send(switchValue);
        }

        public int CompareTo(PathLoaderConditionSet b)
        {
            // Switches in different groups order by group. Within one group they order by
            // position.
            var result = Group.InsertBuilder.CompareTo(b.Group.InsertBuilder);
            if (result == 0)
            {
                return _position.CompareTo(b._position);
            }
            return result;
        }
    }

}
