/*
 * Carries a failed client work request's id and error text as direct-data event arguments, and
 * defines the exception that work requests raise for invalid operations, optionally wrapping the
 * cause.
 */
using System;

namespace PRIRORA.NetworkTypes.DirectData
{
	public class ClientWorkErrorEventArgs: DirectDataEventArgs
	{
		public ClientWorkErrorEventArgs()
		{
		}

		public int RequestId { get; set; }

		public string ErrorString{get;set;}

	}

	public class WorkRequestInvalidOperationException: Exception
	{
		public WorkRequestInvalidOperationException(string message, Exception innerException)
			:base(message, innerException)
		{ }

		public WorkRequestInvalidOperationException(string message)
			:base(message)
		{ }
	}

}
