/*
 * A work element that only adds two constructors, one for a root with a job id and one for a child
 * of a parent. All of its behaviour comes from FileSerializer.
 */
namespace Project
{
    public class ComponentAttribute : FileSerializer
    {
        public ComponentAttribute(int jobId, string name) : base(jobId, name, null)
        {
        }

        public ComponentAttribute(FileSerializer parent, string name) : base(parent, name, null)
        {
        }
    }
}
