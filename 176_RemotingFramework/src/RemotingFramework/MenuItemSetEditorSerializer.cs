/*
 * Abstract base for IDescribesService whose ServiceType and ServiceContractType getters both throw
 * NotSupportedException; neither property is virtual, so reading them through this type always
 * throws.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace PRIRORA.RemotingFramework
{
    internal abstract class MenuItemSetEditorSerializer : PRIRORA.RemotingFramework.IDescribesService
	{
		protected MenuItemSetEditorSerializer()
		{

		}

        public Type ServiceType
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public Type ServiceContractType
        {
            get
            {
                throw new NotSupportedException();
            }
        }
	}
}
