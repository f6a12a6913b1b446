/*
 * Explicitly implements IComposesSequencedFilePaths so that reading the initial sequence numbers
 * or composing a file path through that interface throws NotSupportedException.
 */
using PRIRORA.UtilsLib.FileRotate;
using System;
using System.Collections.Generic;

namespace PRIRORA.UtilsLib 
{
	abstract class AssistantLayoutActivityService : IComposesSequencedFilePaths
	{
		IEnumerable<ulong> IComposesSequencedFilePaths.InitialSequenceNumbers
		{
			get { throw new NotSupportedException(); }
		}

		string IComposesSequencedFilePaths.ComposeFilePath(ulong sequenceNumber)
		{
			throw new NotSupportedException();
		}
	}
}
