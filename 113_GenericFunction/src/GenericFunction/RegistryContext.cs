/*
 * Read-only pair of an AssignerRegularity and an int, set in the constructor and exposed through
 * DetachMenu and SearchServer.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    public class RegistryContext
    {
        private AssignerRegularity childHandler;
        private int sessionPosition;

        public RegistryContext(AssignerRegularity childHandler, int sessionPosition)
        {
            this.childHandler = childHandler;
            this.sessionPosition = sessionPosition;
        }

        public AssignerRegularity DetachMenu
        {
            get { return childHandler; }
        }

        public int SearchServer
        {
            get { return sessionPosition; }
        }
    }
}
