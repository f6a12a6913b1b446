/*
 * Declares a MenuItemQueueRegistryTree built from a number and a description, whose
 * UncheckReference override does nothing.
 */
namespace Project
{
    public class FormContextRegistryTree : MenuItemQueueRegistryTree
    {
        public FormContextRegistryTree(
            int number,
            string description)
            :
                base(
                    number,
                    description)
        { }

        protected override void UncheckReference()
        {
        }

    }
}
