/*
 * Configures the NodeFactory base as the "Short" variant with ids in the 8300 range and
 * ResourceQueue.parentData, reporting SaveContext 96000.
 */
namespace AudioEngine
{
    public class FileSerializer : NodeFactory
    {
        public FileSerializer(ComponentSerializer serializer, int index) :
            base(serializer, index, "Short", 8300, 8303, 8306, 8307, 8304, 8305, 8308, 8309, ResourceQueue.parentData)
        { }

        public override uint SaveContext
        {
            get { return 96000; }
        }
    }
}
