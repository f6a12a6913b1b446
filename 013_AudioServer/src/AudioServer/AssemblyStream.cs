/*
 * Binds a control to one indexed slot of its owning MenuCollection. Construction registers it
 * there through ChangeVector, and each text update is forwarded to UpdateToolbar with that same
 * index.
 */
namespace AudioServer
{
    using PRIRORA.NetworkTypes;

    internal class AssemblyStream
        : ContextCollection
    {
        readonly int cancelCount;
        readonly MenuCollection activeFilter;

        public AssemblyStream(MenuCollection owner, int index, ControlId ctrlId)
            : base(ctrlId)
        {
            activeFilter = owner;
            cancelCount = index;
            owner.ChangeVector(index, this);
        }

        protected override void UpdateControl(string text)
        {
            activeFilter.UpdateToolbar(cancelCount, text);
        }
    }
}
