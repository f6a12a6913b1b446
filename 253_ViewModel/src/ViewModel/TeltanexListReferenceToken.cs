using PRIRORA.ViewModel.IO;

using System;

namespace ViewModel {
	/// <summary>
	///     Delegate for function to lookup a bulk IO device that is connected at a specified port.
	/// </summary>
	/// <param name="portNumber">number of the corresponding port</param>
	internal delegate DeviceBulkIOPortViewModel TeltanexListReferenceToken(short portNumber);
}
