/*
 * Work element whose work step does nothing; it is built from only a job id and a description.
 */
namespace PRIRORA.ProjectLib
{
    public class DummyWorkElement : WorkElement
    {
        public DummyWorkElement(int jobId, string description) : base(jobId, description)
        {
        }
        protected override void DoTheWork()
        {
            // Do nothing
        }
    }
}
