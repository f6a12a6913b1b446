/*
 * Abstract base that fixes a client's component type and location at construction and requires
 * subclasses to supply a list of load order names and a later step that runs against a Client.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
namespace PRIRORA.ProjectLib
{
    public abstract class ClientInit
    {
        private ComponentType componentType;
        private readonly ClientLocation location;

        protected ClientInit(ComponentType clientComponentType,ClientLocation location)
        {
            ClientComponentType = clientComponentType;
            this.location = location;
        }

        public ComponentType ClientComponentType
        {
            get { return componentType; }
            private set { componentType = value; }
        }
        public ClientLocation Location
        {
            get { return location; }
        }
        public abstract List<string> LoadOrderList { get; }

        /// <summary>
        /// Subclasses put here any work that needs the Client instance, which the constructor does
        /// not receive.
        /// </summary>
        public abstract void DoLateInitTasks(Client client);
    }
}
