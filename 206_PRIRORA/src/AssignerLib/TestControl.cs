/*
 * Minimal AssignerControl whose Display and Prepare overrides only write a console line naming the
 * control and the event arguments passed in.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib
{
    public class TestControl : AssignerControl
    {
        public TestControl(string name, AssignerRegularity regularity, int regular, int index)
            : base(name, regularity, regular, index)
        {
        }

        public override void Display(ValueEventArgs e)
        {
            System.Console.WriteLine("Test control {0}'s display called with {1}", this.Id.Name, e);
        }

        public override void Prepare(PrepareEventArgs e)
        {
            System.Console.WriteLine("Test control {0}'s prepare called with {1}", this.Id.Name, e);
        }
    }
}
