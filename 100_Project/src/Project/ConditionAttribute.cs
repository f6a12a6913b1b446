/*
 * Subclass of IconStream that adds no behaviour; both constructors pass their arguments straight
 * to the base.
 */
namespace Project
{
    public class ConditionAttribute : IconStream
    {
        public ConditionAttribute(int id, string name)
            : base(id, name)
        { }

        public ConditionAttribute(IconStream parent, string name)
            : base(parent, name)
        { }
    }
}
