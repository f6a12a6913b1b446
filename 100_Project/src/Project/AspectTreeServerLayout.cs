/*
 * Tree node built from an id and description whose FindVector override does no work.
 */
namespace Project
{
    public class AspectTreeServerLayout : ProjectTreeServerLayout
    {
        public AspectTreeServerLayout(int id, string description)
            : base(id, description)
        {}

        protected override void FindVector()
        {
        }
    }
}
