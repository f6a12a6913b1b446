/*
 * Abstract base that meets IComposesMessages with explicit implementations that both throw
 * NotSupportedException, so subclasses start with message composition unavailable unless they
 * supply their own.
 */
using System;
using SolteRen.ConMon;
using PRIRORA.WelveZo.Implementation.Messaging;
using PRIRORA.WelveZo.Implementation.Operations;
namespace PRIRORA.WelveZo.Implementation
{
	internal abstract class ReferenceList : IComposesMessages
	{
		protected ReferenceList()
		{
		}

		TxMessage[] IComposesMessages.ComposeMessages<TOperation>(Arguments arguments, string destinationDeviceName)
		{
			throw new NotSupportedException();
		}

		TxMessage[] IComposesMessages.ComposeMessages(Operation operation, Arguments arguments, string destinationDeviceName)
		{
			throw new NotSupportedException();
		}
	}
}
