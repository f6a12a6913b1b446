/*
 * A real-valued EditorTree setting that takes its auto section from the owning ComponentHelper
 * and, on each hardware update, asks that owner to RegisterAssistant.
 */
namespace AudioServer
{
    internal class DialogSettings : EditorTree
    {
        private readonly ComponentHelper block;

        public DialogSettings(string name, PRIRORA.NetworkTypes.AssignerRegularity regularity, int regular,
            int index, PRIRORA.NetworkTypes.RealValueEventArgs defaultValue, ComponentHelper owner)
            : base(name, regularity, regular, index, defaultValue, owner.AutoSection)
        {
            block = owner;
        }

        protected override void UpdateHardware()
        {
            block.RegisterAssistant();
        }
    }
}
