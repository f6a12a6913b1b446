/*
 * Configures the NodeFactory base as the "Long" variant with ids in the 8200 range and
 * ResourceQueue.logPosition, reporting SaveContext 960000.
 */
namespace AudioEngine
{
    public class ReferenceScope : NodeFactory
    {
        public ReferenceScope(ComponentSerializer serializer, int index) :
            base(serializer, index, "Long", 8200, 8203, 8206, 8207, 8204, 8205, 8208, 8209, ResourceQueue.logPosition)
        { }

        public override uint SaveContext
        {
            get { return 960000; }
        }
    }
}
