/*
 * The control's name is the function id name with a .SelectMgrCtrl suffix, and it uses the same
 * regularity, regular and index as that id. Prepare data is handed to the owner's InsertBuilder
 * and LED values to the owner's GenerateProject. Both calls are skipped when the owner is null.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    // Control side of a select switch: keeps whether its indicator is lit and
    // passes prepare and display values on to the owning switch
    internal class ImageTokenConditionSet : AssignerControl
    {
        private PathLoaderConditionSet _owner;

        private bool _isOn;

        public ImageTokenConditionSet(FunctionId id, PathLoaderConditionSet owner)
            : base(id.Name + ".SelectMgrCtrl", id.Regularity, id.Regular,
                id.Index)
        {
            _owner = owner;
        }

        public bool IsOn
        {
            get { return _isOn; }
            private set { _isOn = value; }
        }

        public override void Prepare(PrepareEventArgs e)
        {
            if (_owner != null)
            {
                _owner.InsertBuilder(e);
            }
        }

        public override void Display(ValueEventArgs e)
        {
            // Display values that are not LED values are ignored, and IsOn keeps its last state.
            var ledValue = e as LedValueEventArgs;
            if (ledValue != null)
            {
                var ledStatus = ledValue.LedStatus;
                // Off and the enum default both count as off, and any other status counts as lit.
                // When the LED is lit and the manager has OnArgs, those are forwarded in place of
                // the received value.
                IsOn = !(ledStatus == LedStatus.Off || ledStatus == default(LedStatus));
                if (_owner != null)
                {
                    _owner.GenerateProject(IsOn && _owner.Group.Manager.OnArgs != null
                        ? _owner.Group.Manager.OnArgs
                        : ledValue);
                }
            }
        }
    }
}
