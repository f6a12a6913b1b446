/*
 * Defines per-client-type factories for project service callback handlers. The abstract base
 * records the client's ComponentType, and each subclass supplies a page list, builds a
 * TemplateTableServerLayout for a given client, and may deploy an icon. The ControlApp variant
 * returns a ProjectEditorServerLayout, which talks to a remote ProjectService.
 */
using PRIRORA.NetworkTypes;
using System.Collections.Generic;
using PRIRORA.NetworkDatabaseLib;

namespace Project
{
    //Master connection manager----------------------------------------------------
    public abstract class DatabaseProviderServerLayout
    {
        public abstract List<string> LoadPage { get; }
        public abstract TemplateTableServerLayout SearchPartition(NodeSettingsServerLayout func, MenuScopeServerLayout client);
        public abstract void DeployIcon(MenuScopeServerLayout client);

        public ComponentType ClientComponentType
        {
            get { return componentType; }
            private set { componentType = value; }
        }
        private ComponentType componentType;

        // Constructor
        protected DatabaseProviderServerLayout(ComponentType componentType)
        {
            // Set once here; the private setter keeps the type fixed for the object's lifetime.
            ClientComponentType = componentType;
        }
    }

    // DomainTreeServerLayout -----------------------------------------------------
    public class DomainTreeServerLayout : DatabaseProviderServerLayout // ClientType.eControlApp
    {
        // Constructor
        public DomainTreeServerLayout()
            : base(ComponentType.ControlApp)
        {
        }

        public override List<string> LoadPage
        {
            get
            {
                // A new list is built on every get, so a caller can modify the result without
                // changing what later reads return.
                var l = new List<string>();
                l.Add("Misc");
                return l;
            }
        }

        public override TemplateTableServerLayout SearchPartition(NodeSettingsServerLayout func,
                                                       MenuScopeServerLayout client)
        {
            // The func argument is ignored; the handler is bound to whatever network component
            // type MyAudioServerType returns.
            return new ProjectEditorServerLayout(client, PRIRORA.NetworkConnectionManagerLib.ConnectionUtilities.MyAudioServerType());
        }

        public override void DeployIcon(MenuScopeServerLayout client)
        {
        }
    }
}
