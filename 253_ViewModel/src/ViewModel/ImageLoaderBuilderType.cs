/*
 * Callback type mapping a 16-bit port number to a bulk IO port view model.
 */
using System;
using PRIRORA.ViewModel.IO;

namespace ViewModel
{
    internal delegate DeviceBulkIOPortViewModel BulkIOPortLookup(System.Int16 portNumber);
}
