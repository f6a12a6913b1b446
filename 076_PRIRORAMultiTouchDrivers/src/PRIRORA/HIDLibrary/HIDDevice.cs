/*
 * Declares the COM interfaces linking the managed drivers to a native HID library. IHIDDevice
 * opens a device by vendor id, product id and device number and takes a callback. The managed
 * driver implements IHIDReportCallback to receive reports, errors and open and close events.
 * IHIDReport lets the driver query one report's nodes by usage page and usage.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security;

namespace PRIRORA.HIDLibrary
{
	#region IHIDDevice
	[ComImport,
	Guid("2857DD38-67EE-4353-9FBA-880C5732DA32"), 
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
	SuppressUnmanagedCodeSecurity]
	public interface IHIDDevice
	{
		/// <summary>
		/// PreserveSig makes each method return its raw integer status instead of throwing; the
		/// callers treat 0 as success.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)] int SetReportCallback(IHIDReportCallback cback);
		[MethodImpl(MethodImplOptions.PreserveSig)] int Open(string vendorID, string productID, int deviceNo);
		[MethodImpl(MethodImplOptions.PreserveSig)] int Close();
		[MethodImpl(MethodImplOptions.PreserveSig)] int IsPresent();
	}
	#endregion

	#region IHIDReport
	
	[ComImport,
	Guid("0C0D5BAE-11F4-4371-AA6C-03C69177F5B6"), 
	SuppressUnmanagedCodeSecurity,
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IHIDReport
	{
		[MethodImpl(MethodImplOptions.PreserveSig)] int GetBuffer(out byte[] buffer);
		[MethodImpl(MethodImplOptions.PreserveSig)] int GetNodeCount(out ushort count);
		[MethodImpl(MethodImplOptions.PreserveSig)] int GetValue(ushort node, ushort page, ushort usage, out uint value);
		/// <summary>
		/// HasUsage and Supports return status codes, not booleans. HIDGenericDriver calls HasUsage
		/// on a node only when Supports succeeds for it.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)] int HasUsage(ushort node, ushort page, ushort usage);
		[MethodImpl(MethodImplOptions.PreserveSig)] int GetRange(ushort node, ushort page, ushort usage, out int min, out int max);
		[MethodImpl(MethodImplOptions.PreserveSig)] int Supports(ushort node, ushort page, ushort usage);
	}		
	#endregion

	#region IHIDReportCallback

	[ComImport,
	Guid("4B49F61B-8582-43E0-A2C1-1BBB8AAD292C"), 
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
	SuppressUnmanagedCodeSecurity]
	public interface IHIDReportCallback
	{
		[MethodImpl(MethodImplOptions.PreserveSig)] int OnReport(IHIDReport report);
		[MethodImpl(MethodImplOptions.PreserveSig)] int OnError(string error);
		[MethodImpl(MethodImplOptions.PreserveSig)] int OnOpen();
		[MethodImpl(MethodImplOptions.PreserveSig)] int OnClose();
	}
	#endregion

	#region struct definitions

	/// <summary>
	/// Rectangle structure.
	/// </summary>
	public struct tagRECT { public int left, top, right, bottom; }

	#endregion
}
