/*
 * Both explicit IComposesMessages overloads throw NotSupportedException, so calls through that
 * interface on a derived instance fail unless the derived class implements the interface again.
 */
using System;
using SolteRen.ConMon;
using PRIRORA.UtilsLib;
using PRIRORA.WelveZo.Implementation.Messaging;
using PRIRORA.WelveZo.Implementation.Operations;

namespace PRIRORA.WelveZo.Implementation
{
	internal abstract class PartitionFactory : IComposesMessages
	{
		protected PartitionFactory()
		{
		}

		TxMessage[] IComposesMessages.ComposeMessages<TArgs>(Arguments args, string message)
		{
			throw new NotSupportedException();
		}
		TxMessage[] IComposesMessages.ComposeMessages(Operation operation, Arguments args, string message)
		{
			throw new NotSupportedException();
		}
	}
}
