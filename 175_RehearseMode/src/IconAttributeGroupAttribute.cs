/*
 * Event arguments holding an old and a new ConditionTreeGroupAttribute as plain read-write
 * properties. Both start null, and nothing here checks either value or relates one to the other.
 */
namespace RehearseMode
{
    using System;

    internal sealed class IconAttributeGroupAttribute: EventArgs
    {
        public IconAttributeGroupAttribute()
        {
        }

        private ConditionTreeGroupAttribute oldPathIO;

        public ConditionTreeGroupAttribute OldPathIO
        {
            get
            {
                return oldPathIO;
            }
            set
            {
                oldPathIO = value;
            }
        }

        private ConditionTreeGroupAttribute newPathIO;

        public ConditionTreeGroupAttribute NewPathIO
        {
            get
            {
                return newPathIO;
            }
            set
            {
                newPathIO = value;
            }
        }
    }
}
