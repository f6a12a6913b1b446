/*
 * Connects the program's managed wrappers to the native Dante API. Most declarations either import
 * an entry point from the dapi library or a Windows system library, or forward to a DanteApi
 * method with the same name and signature. Around them sit helpers the wrappers need: string and
 * memory helpers, readers that turn a browse-device resource id back into a native pointer,
 * building and comparing vendor ids, and a range formatter for index lists. Native callbacks
 * arrive at the On... methods. Each maps the native handle back to its managed wrapper through
 * that wrapper type's Instances registry and hands the call on, and most of them trace instead of
 * throwing when the lookup misses or the handler fails. A callback therefore reaches its wrapper
 * only if the wrapper was registered under the same pointer value before the callback fires, and
 * defining TRACE keeps the conditional TraceSource.TraceEvent calls in the build.
 */
#define TRACE

using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using Browser = SolteRen.Browsing.Browser;
using BrowsingDevice = SolteRen.Browsing.Device;
using ConMonClient = SolteRen.ConMon.Client;
using ManagerClient = SolteRen.ConMon.ManagerClient;
using DomainHandler = SolteRen.Domains.DomainHandler;
using RoutingDevice = SolteRen.Routing.Device;
using RxChannel = SolteRen.Routing.RxChannel;

internal static unsafe partial class Module1
{
    /// <summary>
    /// The native Dante API library that the functions below are imported from; those with a body
    /// forward to its managed stand-in (stubs/DanteApi).
    /// </summary>
    internal const string DanteLibrary = "dapi";

    #region Native functions

    /// <summary>
    /// Forwarded declarations like this one take the same parameters a native import would but call
    /// DanteApi, so the rest of the program uses one name either way. The browse handle passes
    /// through untouched, and nothing is checked in front of the call.
    /// </summary>
    internal static uint db_browse_restart(db_browse* browse) => DanteApi.db_browse_restart(browse);

    /// <summary>
    /// Each import here uses the same attributes. Cdecl sets the calling convention, PreserveSig
    /// returns the native value as the method's result instead of turning it into an exception, and
    /// SuppressUnmanagedCodeSecurity skips the security stack walk on each call. This call takes
    /// the address of an aud_env pointer and writes the new environment through it.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint aud_env_setup(aud_env** env);

    /// <summary>
    /// Takes the environment pointer itself rather than its address, so the call cannot clear the
    /// caller's variable, which still holds the old value afterwards.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern void aud_env_release(aud_env* env);

    /// <summary>
    /// Unlike aud_env_release, this release takes the address of the flow handle (dr_handle**), so
    /// the library can reach the caller's variable itself; dr_rxflow_release further down has the
    /// same shape.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint dr_txflow_release(dr_handle** flow);

    /// <summary>
    /// Returns a pointer to a NUL-terminated byte string. The helpers in this file turn such
    /// pointers into managed strings with new string(sbyte*), which copies the bytes into a new
    /// string.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* db_browse_channel_get_canonical_name(db_browse_channel* channel);

    /// <summary>
    /// includeChildren is passed as a raw uint with no bool marshalling, so the caller supplies the
    /// numeric value directly, as with every other uint flag parameter in these imports.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint db_browse_channel_reconfirm(db_browse_channel* channel, uint includeChildren);

    /// <summary>
    /// Gives the count to loop over with db_browse_channel_label_at_index below; indexes then run
    /// from 0 to count - 1, both as uint.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint db_browse_channel_get_num_labels(db_browse_channel* channel);

    /// <summary>
    /// Returns a native label node pointer for one index; bia below is the cast that goes from a
    /// stored resource id back to this pointer type.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern db_browse_label* db_browse_channel_label_at_index(db_browse_channel* channel, uint index);

    /// <summary>
    /// The label name comes back as a byte-string pointer, read like the other sbyte* results.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* db_browse_label_get_name(db_browse_label* label);

    /// <summary>
    /// Reconfirms a single label; the channel form above additionally takes the includeChildren
    /// value.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint db_browse_label_reconfirm(db_browse_label* label);

    /// <summary>
    /// Forwarders hand their arguments and results through unchanged, so a null browse pointer
    /// reaches DanteApi as null; this file adds no checks in front of them.
    /// </summary>
    internal static uint db_browse_using_localhost(db_browse* browse) => DanteApi.db_browse_using_localhost(browse);

    /// <summary>
    /// Windows conversion from UTF-16 to a multi-byte code page. SetLastError = true makes the
    /// runtime save the thread's last Win32 error after the call, so Marshal.GetLastWin32Error can
    /// report why a zero result happened. A null output buffer with zero length asks only for the
    /// required size.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "WideCharToMultiByte", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern int WideCharToMultiByte(uint codePage, uint flags, char* wideString, int wideLength, sbyte* multiByteString, int multiByteLength, sbyte* defaultChar, int* usedDefaultChar);

    /// <summary>
    /// The caller passes an identifier buffer together with its element count, both owned by the
    /// caller.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint aud_interface_get_identifiers(aud_env* env, aud_interface_identifier_t* identifiers, uint count);

    /// <summary>
    /// flags is passed through as a raw bit set; this file defines no values for it.
    /// </summary>
    internal static uint db_browse_rediscover(db_browse* browse, uint flags) => DanteApi.db_browse_rediscover(browse, flags);

    /// <summary>
    /// Milliseconds since system start as a 64-bit count, so unlike GetTickCount it does not wrap
    /// after about 49.7 days, and intervals can be measured by plain subtraction.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "GetTickCount64", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern ulong GetTickCount64();

    /// <summary>
    /// Takes the network pointer that db_browse_get_network returns, not the browse itself.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint db_browse_network_get_num_devices(db_browse_network* network);

    /// <summary>
    /// The reverse direction of WideCharToMultiByte. GetWideCharCount calls it with a null output
    /// buffer and zero length, which returns the needed length in wide characters. A 0 result means
    /// failure, and the saved last error says why.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "MultiByteToWideChar", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern int MultiByteToWideChar(uint codePage, uint flags, sbyte* multiByteString, int multiByteLength, char* wideString, int wideLength);

    /// <summary>
    /// The name is passed as a NUL-terminated byte string, so a managed string must first be
    /// converted into native bytes that stay in place for the call.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern db_browse_device* db_browse_network_device_with_name(db_browse_network* network, sbyte* name);

    /// <summary>
    /// Writes the text for an error code into the caller's buffer and returns a pointer to read it
    /// from. ResultToString passes a 256-byte stack buffer, so that pointer must be read before
    /// ResultToString returns.
    /// </summary>
    internal static sbyte* aud_error_message(uint error, sbyte* buffer) => DanteApi.aud_error_message(error, buffer);

    /// <summary>
    /// Fills a caller-owned db_browse_config_t, the same struct type db_browse_start_config takes
    /// by pointer.
    /// </summary>
    internal static void db_browse_config_init_defaults(db_browse_config_t* config) => DanteApi.db_browse_config_init_defaults(config);

    /// <summary>
    /// Returns the network view of a browse, the pointer type that
    /// db_browse_network_get_num_devices and db_browse_network_device_with_name take.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern db_browse_network* db_browse_get_network(db_browse* browse);

    /// <summary>
    /// C runtime multi-byte to wide conversion, with size_t declared as ulong. By the C standard,
    /// an invalid byte sequence makes it return (size_t)-1, which reads here as ulong.MaxValue.
    /// </summary>
    [DllImport("msvcrt.dll", EntryPoint = "mbstowcs", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern ulong mbstowcs(char* destination, sbyte* source, ulong count);

    /// <summary>
    /// Receives the handle by value, so the call cannot clear the caller's copy of it.
    /// </summary>
    internal static void db_browse_delete(db_browse* browse) => DanteApi.db_browse_delete(browse);

    internal static void db_browse_stop(db_browse* browse) => DanteApi.db_browse_stop(browse);

    /// <summary>
    /// types is a raw bit set of browse kinds; the new browse is written through the db_browse**
    /// out parameter.
    /// </summary>
    internal static uint db_browse_new_dapi(dapi* api, uint types, db_browse** browse) => DanteApi.db_browse_new_dapi(api, types, browse);

    internal static uint db_browse_start_config(db_browse* browse, db_browse_config_t* config) => DanteApi.db_browse_start_config(browse, config);

    /// <summary>
    /// GetRouterInfo wraps this and returns null both for a zero resource id and for a null result.
    /// </summary>
    internal static sbyte* db_browse_device_get_router_info(db_browse_device* device) => DanteApi.db_browse_device_get_router_info(device);

    /// <summary>
    /// The device's browse types come back as a raw uint bit set.
    /// </summary>
    internal static uint db_browse_device_get_browse_types(db_browse_device* device) => DanteApi.db_browse_device_get_browse_types(device);

    /// <summary>
    /// Id accessors return pointers; GetModelId and GetVendorId build Id64 objects from theirs,
    /// while the manufacturer id has no such wrapper in this file.
    /// </summary>
    internal static dante_id64* db_browse_device_get_manufacturer_id(db_browse_device* device) => DanteApi.db_browse_device_get_manufacturer_id(device);

    /// <summary>
    /// GetInstanceId wraps this and builds an InstanceId from the pointer; IsSameDanteDevice relies
    /// on GetInstanceId to compare devices.
    /// </summary>
    internal static dante_instance_id* db_browse_device_get_instance_id(db_browse_device* device) => DanteApi.db_browse_device_get_instance_id(device);

    internal static ushort db_browse_device_get_upgrade_mode_version(db_browse_device* device) => DanteApi.db_browse_device_get_upgrade_mode_version(device);

    /// <summary>
    /// timeout and flags are passed raw; this file states no units or flag values for them.
    /// </summary>
    internal static uint db_browse_device_reconfirm(db_browse_device* device, uint timeout, uint flags) => DanteApi.db_browse_device_reconfirm(device, timeout, flags);

    internal static dante_id64* db_browse_device_get_vendor_id(db_browse_device* device) => DanteApi.db_browse_device_get_vendor_id(device);

    /// <summary>
    /// Version accessors return pointers to dante_version structs, which the caller reads through
    /// the pointer.
    /// </summary>
    internal static dante_version* db_browse_device_get_arcp_version(db_browse_device* device) => DanteApi.db_browse_device_get_arcp_version(device);

    internal static dante_version* db_browse_device_get_router_version(db_browse_device* device) => DanteApi.db_browse_device_get_router_version(device);

    /// <summary>
    /// GetDefaultName wraps this with the same null handling as GetDeviceName.
    /// </summary>
    internal static sbyte* db_browse_device_get_default_name(db_browse_device* device) => DanteApi.db_browse_device_get_default_name(device);

    internal static dante_version* db_browse_device_get_arcp_min_version(db_browse_device* device) => DanteApi.db_browse_device_get_arcp_min_version(device);

    /// <summary>
    /// GetModelId reads the id through this pointer and returns null when it is null.
    /// </summary>
    internal static dante_id64* db_browse_device_get_model_id(db_browse_device* device) => DanteApi.db_browse_device_get_model_id(device);

    /// <summary>
    /// GetDeviceName copies this into a managed string, or returns null for a null pointer.
    /// </summary>
    internal static sbyte* db_browse_device_get_name(db_browse_device* device) => DanteApi.db_browse_device_get_name(device);

    /// <summary>
    /// Imported directly, unlike most of the device accessors around it, which forward to DanteApi.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint db_browse_device_reresolve(db_browse_device* device, uint flags);

    internal static ushort db_browse_device_get_safe_mode_version(db_browse_device* device) => DanteApi.db_browse_device_get_safe_mode_version(device);

    /// <summary>
    /// The SDP accessors read fields from one session description; the descriptor pointer they take
    /// is the one db_browse_sdp_get_descriptor writes.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* dante_sdp_get_origin_username(dante_sdp_descriptor* sdp);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* dante_sdp_get_session_name(dante_sdp_descriptor* sdp);

    /// <summary>
    /// The per-media accessors take a byte mediaIndex, so indexes 0 to 255 can be addressed;
    /// dante_sdp_get_group_mdesc_count gives the count to loop over.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort dante_sdp_get_mdesc_stream_port(dante_sdp_descriptor* sdp, byte mediaIndex);

    /// <summary>
    /// Clock reference accessors return pointers, so the struct is read through them rather than
    /// received as a value.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern dante_clock_grandmaster_uuid_t* dante_sdp_get_network_clock_ref(dante_sdp_descriptor* sdp);

    /// <summary>
    /// Addresses come back as raw uints, so code that formats them must follow the byte order the
    /// library uses.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint dante_sdp_get_mdesc_conn_addr(dante_sdp_descriptor* sdp, byte mediaIndex);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* dante_sdp_get_mdesc_id(dante_sdp_descriptor* sdp, byte mediaIndex);

    /// <summary>
    /// Returns nothing and writes the descriptor through an out parameter instead, so pass the
    /// address of a dante_sdp_descriptor pointer.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern void db_browse_sdp_get_descriptor(db_browse_sdp* browseSdp, dante_sdp_descriptor** sdp);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* dante_sdp_get_mdesc_title(dante_sdp_descriptor* sdp, byte mediaIndex);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint dante_sdp_get_session_conn_addr(dante_sdp_descriptor* sdp);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint dante_sdp_get_origin_addr(dante_sdp_descriptor* sdp);

    /// <summary>
    /// Answers with a raw uint rather than a marshalled bool, as the other is_ and has_ imports do.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint dante_sdp_source_is_dante(dante_sdp_descriptor* sdp);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort dante_sdp_get_stream_num_chans(dante_sdp_descriptor* sdp);

    /// <summary>
    /// The encoding is a raw ushort code, the same type dante_formats_non_pcm_encoding_at_index
    /// returns.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort dante_sdp_get_stream_encoding(dante_sdp_descriptor* sdp);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern dante_clock_subdomain_name_t* dante_sdp_get_network_clock_ref_domain(dante_sdp_descriptor* sdp);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern byte dante_sdp_get_stream_payload_type(dante_sdp_descriptor* sdp);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint dante_sdp_get_stream_sample_rate(dante_sdp_descriptor* sdp);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* dante_sdp_get_session_information(dante_sdp_descriptor* sdp);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint dante_sdp_get_mdesc_clock_offset(dante_sdp_descriptor* sdp, byte mediaIndex);

    /// <summary>
    /// Count of media descriptions in the session group, the bound for the byte mediaIndex that the
    /// per-media accessors above take.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern byte dante_sdp_get_group_mdesc_count(dante_sdp_descriptor* sdp);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort dante_sdp_stream_get_port(dante_sdp_descriptor* sdp);

    /// <summary>
    /// A 64-bit session id, the same ulong type dr_rxflow_get_rensavia67_sdp_session_id writes, so
    /// the two values share a type.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ulong dante_sdp_get_session_id(dante_sdp_descriptor* sdp);

    /// <summary>
    /// Message builders take a caller-owned body buffer and its size. The paired get_size accessors
    /// return a ushort, the same type as the bodySize that conmon_client_send_control_message
    /// takes.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern void conmon_fenrovo_init_clocking_control(conmon_message_body_t* body, uint size);

    /// <summary>
    /// preferred is a byte value passed raw.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern void conmon_fenrovo_clocking_control_set_preferred(conmon_message_body_t* body, byte preferred);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort conmon_fenrovo_clocking_control_get_size(conmon_message_body_t* body);

    /// <summary>
    /// source is a ushort code, the same width conmon_fenrovo_clock_source_string takes when
    /// turning a source into text.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern void conmon_fenrovo_clocking_control_set_source(conmon_message_body_t* body, ushort source);

    /// <summary>
    /// Returns the body's message type as a ushort, the same type conmon_fenrovo_init_query_message
    /// takes as messageType.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort conmon_fenrovo_message_get_type(conmon_message_body_t* body);

    /// <summary>
    /// In routing-ready status, the ready flag is a uint, the channel counts are ushorts and the
    /// link is a byte.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint conmon_fenrovo_routing_ready_status_is_ready(conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort conmon_fenrovo_routing_ready_status_num_txchannels(conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort conmon_fenrovo_routing_ready_status_num_rxchannels(conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort conmon_fenrovo_interface_status_num_interfaces(conmon_message_body_t* body);

    /// <summary>
    /// Switch VLAN status accessors return config ids as ushorts, the same type
    /// conmon_fenrovo_switch_vlan_control_set_config_id takes.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort conmon_fenrovo_switch_vlan_status_get_reboot_config_id(conmon_message_body_t* body);

    /// <summary>
    /// GetIdBytes reads an id set through this call and conmon_fenrovo_id_set_num_elements, one
    /// byte per element.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern byte conmon_fenrovo_id_set_element_at_index(conmon_message_body_t* body, ushort index);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern byte conmon_fenrovo_routing_ready_status_link(conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort conmon_fenrovo_switch_vlan_status_get_current_config_id(conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort conmon_fenrovo_switch_vlan_status_num_configs(conmon_message_body_t* body);

    /// <summary>
    /// The element count is a ushort, so an id set read by GetIdBytes holds at most 65535 bytes.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort conmon_fenrovo_id_set_num_elements(conmon_message_body_t* body);

    /// <summary>
    /// Reads the body size from a message head, as a ushort.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort conmon_message_head_get_body_size(conmon_message_head* head);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort conmon_fenrovo_switch_vlan_status_max_vlans(conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern byte conmon_fenrovo_audio_interface_get_alignment(conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern byte conmon_fenrovo_audio_interface_get_chans_per_tdm(conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern byte conmon_fenrovo_audio_interface_get_framing(conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern byte conmon_fenrovo_audio_interface_get_channel_mapping(conmon_message_body_t* body);

    /// <summary>
    /// The subscription index is a ushort, the same type conmon_client_max_subscriptions returns.
    /// </summary>
    internal static conmon_client_subscription* conmon_client_subscription_at_index(conmon_client* client, ushort index) => DanteApi.conmon_client_subscription_at_index(client, index);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint conmon_client_get_ddm_is_connected(conmon_client* client);

    /// <summary>
    /// Returns a pointer to the head's vendor id; conmon_vendor_id_equals compares such a pointer
    /// byte by byte with CONMON_VENDOR_ID_FENROVO or any other id.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern conmon_vendor_id_t* conmon_message_head_get_vendor_id(conmon_message_head* head);

    /// <summary>
    /// Disconnect and delete (conmon_client_delete below) are separate calls on the same client
    /// handle, each returning its own uint.
    /// </summary>
    internal static uint conmon_client_disconnect(conmon_client* client) => DanteApi.conmon_client_disconnect(client);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* conmon_client_get_dns_domain_name(conmon_client* client);

    internal static uint conmon_client_is_subscribed_global(conmon_client* client, ushort channelType) => DanteApi.conmon_client_is_subscribed_global(client, channelType);

    internal static uint conmon_client_delete(conmon_client* client) => DanteApi.conmon_client_delete(client);

    internal static dante_version* conmon_client_get_server_version(conmon_client* client) => DanteApi.conmon_client_get_server_version(client);

    /// <summary>
    /// Parses a metering body by filling three out parameters: the version byte and the transmit
    /// and receive channel counts. The caller provides storage for each.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint conmon_metering_message_parse(conmon_message_body_t* body, byte* version, ushort* numTxChannels, ushort* numRxChannels);

    internal static dante_instance_id* conmon_client_get_instance_id(conmon_client* client) => DanteApi.conmon_client_get_instance_id(client);

    /// <summary>
    /// config is a conmon_client_config, the type conmon_client_config_new returns; the new client
    /// is written through the conmon_client** out parameter.
    /// </summary>
    internal static uint conmon_client_new_dapi(dapi* api, conmon_client_config* config, conmon_client** client) => DanteApi.conmon_client_new_dapi(api, config, client);

    /// <summary>
    /// OnClientEvent uses this to find which client an event belongs to, because the event callback
    /// receives only the event pointer.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern conmon_client* conmon_client_event_get_client(conmon_client_event* clientEvent);

    internal static ushort conmon_client_max_subscriptions(conmon_client* client) => DanteApi.conmon_client_max_subscriptions(client);

    internal static conmon_client_state conmon_client_state(conmon_client* client) => DanteApi.conmon_client_state(client);

    internal static uint conmon_client_requests_pending(conmon_client* client) => DanteApi.conmon_client_requests_pending(client);

    internal static void conmon_client_set_subscriptions_changed_callback(conmon_client* client, conmon_client_subscriptions_changed_fn callback) => DanteApi.conmon_client_set_subscriptions_changed_callback(client, callback);

    /// <summary>
    /// Requests take a response callback and a void** through which the library writes a request
    /// id. OnClientRequestResponse later hands the client a void* requestId of that same type.
    /// </summary>
    internal static uint conmon_client_subscribe(conmon_client* client, conmon_client_response_fn response, void** requestId, ushort channelType, sbyte* deviceName) => DanteApi.conmon_client_subscribe(client, response, requestId, channelType, deviceName);

    internal static uint conmon_client_unsubscribe(conmon_client* client, conmon_client_response_fn response, void** requestId, ushort channelType, sbyte* deviceName) => DanteApi.conmon_client_unsubscribe(client, response, requestId, channelType, deviceName);

    /// <summary>
    /// The global forms drop the device name that the plain forms above pass as a byte string.
    /// </summary>
    internal static uint conmon_client_subscribe_global(conmon_client* client, conmon_client_response_fn response, void** requestId, ushort channelType) => DanteApi.conmon_client_subscribe_global(client, response, requestId, channelType);

    internal static uint conmon_client_unsubscribe_global(conmon_client* client, conmon_client_response_fn response, void** requestId, ushort channelType) => DanteApi.conmon_client_unsubscribe_global(client, response, requestId, channelType);

    internal static uint conmon_client_register_control_messages(conmon_client* client, conmon_client_response_fn response, void** requestId, uint enabled) => DanteApi.conmon_client_register_control_messages(client, response, requestId, enabled);

    internal static uint conmon_client_register_monitoring_messages(conmon_client* client, conmon_client_response_fn response, void** requestId, ushort channelType, ushort channelDirection, uint enabled) => DanteApi.conmon_client_register_monitoring_messages(client, response, requestId, channelType, channelDirection, enabled);

    /// <summary>
    /// vendorId points at an id such as CONMON_VENDOR_ID_FENROVO, and body with bodySize describes
    /// a caller-built buffer that must fit a ushort length.
    /// </summary>
    internal static uint conmon_client_send_control_message(conmon_client* client, conmon_client_response_fn response, void** requestId, sbyte* deviceName, conmon_vendor_id_t* vendorId, byte* body, ushort bodySize, uint timeoutUs) => DanteApi.conmon_client_send_control_message(client, response, requestId, deviceName, vendorId, body, bodySize, timeoutUs);

    internal static uint conmon_client_send_monitoring_message(conmon_client* client, conmon_client_response_fn response, void** requestId, ushort channelType, conmon_vendor_id_t* vendorId, byte* body, ushort bodySize) => DanteApi.conmon_client_send_monitoring_message(client, response, requestId, channelType, vendorId, body, bodySize);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint conmon_client_event_get_flags(conmon_client_event* clientEvent);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* conmon_client_get_dante_device_name(conmon_client* client);

    internal static uint conmon_client_is_metering_channel_active(conmon_client* client) => DanteApi.conmon_client_is_metering_channel_active(client);

    internal static uint conmon_client_set_request_limit(conmon_client* client, uint limit) => DanteApi.conmon_client_set_request_limit(client, limit);

    internal static uint conmon_client_auto_connect(conmon_client* client) => DanteApi.conmon_client_auto_connect(client);

    /// <summary>
    /// Cancels by the request id that the request calls wrote through their void** parameter.
    /// </summary>
    internal static void conmon_client_request_cancel(conmon_client* client, void* requestId) => DanteApi.conmon_client_request_cancel(client, requestId);

    /// <summary>
    /// Reads peaks from a metering body at a ushort offset and returns a byte pointer.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern byte* conmon_metering_message_get_peaks_const(conmon_message_body_t* body, ushort offset);

    /// <summary>
    /// The largest body sizes come back as ulong, but a body must also fit the ushort bodySize the
    /// send calls take.
    /// </summary>
    internal static ulong conmon_client_control_message_max_body_size(conmon_client* client) => DanteApi.conmon_client_control_message_max_body_size(client);

    internal static ulong conmon_client_monitoring_message_max_body_size(conmon_client* client) => DanteApi.conmon_client_monitoring_message_max_body_size(client);

    /// <summary>
    /// The config setters take the conmon_client_config that conmon_client_new_dapi consumes.
    /// </summary>
    internal static void conmon_client_config_set_vendor_broadcast_channel_enabled(conmon_client_config* config, uint enabled) => DanteApi.conmon_client_config_set_vendor_broadcast_channel_enabled(config, enabled);

    internal static void conmon_client_config_delete(conmon_client_config* config) => DanteApi.conmon_client_config_delete(config);

    internal static void conmon_client_config_set_metering_channel_port(conmon_client_config* config, ushort port) => DanteApi.conmon_client_config_set_metering_channel_port(config, port);

    internal static void conmon_client_config_set_metering_channel_enabled(conmon_client_config* config, uint enabled) => DanteApi.conmon_client_config_set_metering_channel_enabled(config, enabled);

    /// <summary>
    /// Imported directly, unlike the forwarded config setters around it; the address is a raw uint.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern void conmon_client_config_set_vendor_broadcast_channel_address(conmon_client_config* config, uint address);

    internal static void conmon_client_config_set_serial_channel_enabled(conmon_client_config* config, uint enabled) => DanteApi.conmon_client_config_set_serial_channel_enabled(config, enabled);

    internal static void conmon_client_config_allow_metering_channel_init_failure(conmon_client_config* config, uint allow) => DanteApi.conmon_client_config_allow_metering_channel_init_failure(config, allow);

    /// <summary>
    /// Builds a config from a name given as a NUL-terminated byte string;
    /// conmon_client_config_delete takes the same pointer type.
    /// </summary>
    internal static conmon_client_config* conmon_client_config_new(sbyte* name) => DanteApi.conmon_client_config_new(name);

    internal static sbyte* conmon_client_subscription_get_device_name(conmon_client_subscription* subscription) => DanteApi.conmon_client_subscription_get_device_name(subscription);

    internal static conmon_endpoint_addresses_t* conmon_client_subscription_get_addresses(conmon_client_subscription* subscription) => DanteApi.conmon_client_subscription_get_addresses(subscription);

    internal static dante_instance_id* conmon_client_subscription_get_instance_id(conmon_client_subscription* subscription) => DanteApi.conmon_client_subscription_get_instance_id(subscription);

    /// <summary>
    /// Finds a subscription by channel type and byte-string device name; the returned pointer is
    /// the type the subscription accessors take.
    /// </summary>
    internal static conmon_client_subscription* conmon_client_get_subscription(conmon_client* client, ushort channelType, sbyte* deviceName) => DanteApi.conmon_client_get_subscription(client, channelType, deviceName);

    internal static ushort conmon_client_subscription_get_rxstatus(conmon_client_subscription* subscription) => DanteApi.conmon_client_subscription_get_rxstatus(subscription);

    internal static ushort conmon_client_subscription_get_channel_type(conmon_client_subscription* subscription) => DanteApi.conmon_client_subscription_get_channel_type(subscription);

    /// <summary>
    /// Clocking-status accessors read one received body. The port accessors also take a port
    /// pointer, from conmon_fenrovo_port_status_ext2_get_port_at_index or, for the network index,
    /// from the ext3 variant.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern byte conmon_fenrovo_clocking_status_get_clock_stratum(conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern byte conmon_fenrovo_clocking_status_get_port_flag_user_disabled(conmon_message_body_t* body, conmon_fenrovo_port_status_ext2* port);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint conmon_fenrovo_clocking_status_get_unicast_delay_requests(conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern byte conmon_fenrovo_clocking_status_get_port_flag_unicast_delay_request(conmon_message_body_t* body, conmon_fenrovo_port_status_ext2* port);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* conmon_fenrovo_clocking_status_get_subdomain_name(conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort conmon_fenrovo_clocking_status_get_ext_wc_state(conmon_message_body_t* body);

    /// <summary>
    /// Takes the port first and the body second, the reverse of the ext2 port accessors nearby.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort conmon_fenrovo_port_status_get_port_state(conmon_fenrovo_port_status* port, conmon_message_body_t* body);

    /// <summary>
    /// Ports returned here are conmon_fenrovo_port_status, a different type from the ext2 and ext3
    /// ports, so each accessor family accepts only its own port type.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern conmon_fenrovo_port_status* conmon_fenrovo_clocking_status_port_at_index(conmon_message_body_t* body, ushort index);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint conmon_fenrovo_clocking_status_get_slave_only_enabled(conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort conmon_fenrovo_clocking_status_get_servo_state(conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern conmon_fenrovo_port_status_ext2* conmon_fenrovo_port_status_ext2_get_port_at_index(conmon_message_body_t* body, ushort index);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern byte conmon_fenrovo_clocking_status_get_port_flag_link_down(conmon_message_body_t* body, conmon_fenrovo_port_status_ext2* port);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort conmon_fenrovo_clocking_status_get_port_network_index(conmon_message_body_t* body, conmon_fenrovo_port_status_ext3* port);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort conmon_fenrovo_clocking_status_get_subdomain_index(conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint conmon_fenrovo_clocking_status_is_clock_preferred(conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint conmon_fenrovo_clocking_status_get_port_interface_index(conmon_message_body_t* body, conmon_fenrovo_port_status_ext2* port);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern conmon_fenrovo_clock_uuid_t* conmon_fenrovo_clocking_status_get_master_uuid(conmon_message_body_t* body);

    /// <summary>
    /// Gives text for a clock source code; like the other _string functions, it takes the raw
    /// ushort code and returns a byte string.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* conmon_fenrovo_clock_source_string(ushort source);

    /// <summary>
    /// There are two port counts, this total and conmon_fenrovo_clocking_status_num_ports below,
    /// each a ushort.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort conmon_fenrovo_clocking_status_total_num_ports(conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort conmon_fenrovo_clocking_status_get_clock_source(conmon_message_body_t* body);

    /// <summary>
    /// Drift is a signed int, so it can be negative; max drift has the same type.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern int conmon_fenrovo_clocking_status_get_drift(conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern conmon_fenrovo_port_status_ext3* conmon_fenrovo_port_status_ext3_get_port_at_index(conmon_message_body_t* body, ushort index);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort conmon_fenrovo_clocking_status_num_ports(conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort conmon_fenrovo_clocking_status_get_clock_state(conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint conmon_fenrovo_clocking_status_get_multicast_ports_enabled(conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern byte conmon_fenrovo_clocking_status_get_port_transport_layer(conmon_message_body_t* body, conmon_fenrovo_port_status_ext2* port);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern conmon_fenrovo_clock_uuid_t* conmon_fenrovo_clocking_status_get_grandmaster_uuid(conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern byte conmon_fenrovo_clocking_status_get_port_path_type(conmon_message_body_t* body, conmon_fenrovo_port_status_ext2* port);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* conmon_fenrovo_clock_state_string(ushort state);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* conmon_fenrovo_port_state_string(ushort state);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort conmon_fenrovo_clocking_status_get_capabilities(conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort conmon_fenrovo_clocking_status_get_mute_flags(conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern byte conmon_fenrovo_clocking_status_get_port_ptp_version(conmon_message_body_t* body, conmon_fenrovo_port_status_ext2* port);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort conmon_fenrovo_clocking_status_get_port_id(conmon_message_body_t* body, conmon_fenrovo_port_status_ext2* port);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* conmon_fenrovo_servo_state_string(ushort state);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern int conmon_fenrovo_clocking_status_get_max_drift(conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern conmon_fenrovo_clock_uuid_t* conmon_fenrovo_clocking_status_get_uuid(conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort conmon_fenrovo_clocking_status_get_port_state(conmon_message_body_t* body, conmon_fenrovo_port_status_ext2* port);

    /// <summary>
    /// Manufacturer version accessors return names as byte strings. Versions are either returned as
    /// uints or written into caller-supplied dante_version and dante_version_build structs.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* conmon_fenrovo_manf_versions_status_get_model_version_string(conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* conmon_fenrovo_manf_versions_status_get_model_name(conmon_message_body_t* body);

    /// <summary>
    /// Writes through two out pointers, both of which must point at caller storage.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern void conmon_fenrovo_manf_versions_status_get_software_version_build(conmon_message_body_t* body, dante_version* version, dante_version_build* build);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern conmon_vendor_id_t* conmon_fenrovo_manf_versions_status_get_manufacturer(conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint conmon_fenrovo_manf_versions_status_get_model_version(conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern dante_device_id* conmon_fenrovo_manf_versions_status_get_serial_id(conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern void conmon_fenrovo_manf_versions_status_get_firmware_version_build(conmon_message_body_t* body, dante_version* version, dante_version_build* build);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint conmon_fenrovo_manf_versions_status_get_capabilities(conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* conmon_fenrovo_manf_versions_status_get_manufacturer_name(conmon_message_body_t* body);

    /// <summary>
    /// Available sample rates are read by index up to conmon_fenrovo_srate_get_available_count; the
    /// current and new rates are read as uints.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint conmon_fenrovo_srate_get_available(conmon_message_body_t* body, uint index);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint conmon_fenrovo_srate_get_current(conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort conmon_fenrovo_srate_get_mode(conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint conmon_fenrovo_srate_get_new(conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint conmon_fenrovo_srate_get_available_count(conmon_message_body_t* body);

    /// <summary>
    /// Same out-parameter shape as the manufacturer version calls: caller-supplied dante_version
    /// and dante_version_build.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern void conmon_fenrovo_versions_status_get_dante_software_version_build(conmon_message_body_t* body, dante_version* version, dante_version_build* build);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint conmon_fenrovo_versions_status_get_capability_flags(conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* conmon_fenrovo_versions_status_get_dante_model_name(conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern conmon_fenrovo_model_id_t* conmon_fenrovo_versions_status_get_dante_model_id(conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern void conmon_fenrovo_versions_status_get_dante_firmware_version_build(conmon_message_body_t* body, dante_version* version, dante_version_build* build);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint conmon_fenrovo_versions_status_get_dante_api_version(conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint conmon_fenrovo_versions_status_get_uboot_version(conmon_message_body_t* body);

    /// <summary>
    /// The get_size partner of conmon_fenrovo_init_query_message, returning the ushort size of the
    /// built query.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort conmon_fenrovo_query_message_get_size(conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern void conmon_fenrovo_init_query_message(conmon_message_body_t* body, ushort messageType, uint size);

    /// <summary>
    /// Interface statistics accessors take the stats entry first and the body second, like
    /// conmon_fenrovo_port_status_get_port_state.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint conmon_fenrovo_ifstats_get_tx_util(conmon_fenrovo_ifstats* stats, conmon_message_body_t* body);

    /// <summary>
    /// Entries are addressed by interface index and port index;
    /// conmon_fenrovo_ifstats_status_num_interfaces and
    /// conmon_fenrovo_ifstats_status_num_interface_ports give the two counts.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern conmon_fenrovo_ifstats* conmon_fenrovo_ifstats_status_interface_port_at_index(conmon_message_body_t* body, ushort interfaceIndex, ushort portIndex);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern byte conmon_fenrovo_ifstats_get_port_type_index(conmon_fenrovo_ifstats* stats, conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint conmon_fenrovo_ifstats_get_link_speed(conmon_fenrovo_ifstats* stats, conmon_message_body_t* body);

    /// <summary>
    /// Unlike the other ifstats accessors, this one also takes the body's size, as a ulong.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint conmon_fenrovo_ifstats_status_get_capabilities(conmon_message_body_t* body, ulong bodySize);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern byte conmon_fenrovo_ifstats_get_port_type(conmon_fenrovo_ifstats* stats, conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort conmon_fenrovo_ifstats_get_flags(conmon_fenrovo_ifstats* stats, conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort conmon_fenrovo_ifstats_status_num_interfaces(conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint conmon_fenrovo_ifstats_get_tx_errors(conmon_fenrovo_ifstats* stats, conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint conmon_fenrovo_ifstats_get_rx_util(conmon_fenrovo_ifstats* stats, conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint conmon_fenrovo_ifstats_get_rx_errors(conmon_fenrovo_ifstats* stats, conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort conmon_fenrovo_ifstats_status_num_interface_ports(conmon_message_body_t* body, ushort interfaceIndex);

    /// <summary>
    /// The get_size half of the interface control builder pair;
    /// conmon_fenrovo_init_interface_control below writes the body.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort conmon_fenrovo_interface_control_get_size(conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern void conmon_fenrovo_init_interface_control(conmon_message_body_t* body, uint size);

    /// <summary>
    /// Manager client calls are all forwarded; this one writes the version into a caller-supplied
    /// dante_version.
    /// </summary>
    internal static void cmm_info_get_version(cmm_info* info, dante_version* version) => DanteApi.cmm_info_get_version(info, version);

    internal static cmm_config* cmm_client_get_temp_config(cmm_client* client) => DanteApi.cmm_client_get_temp_config(client);

    internal static uint cmm_client_set_system_config(cmm_client* client, cmm_system_config_t* config) => DanteApi.cmm_client_set_system_config(client, config);

    internal static void cmm_config_reset(cmm_config* config) => DanteApi.cmm_config_reset(config);

    internal static ushort cmm_info_max_dante_networks(cmm_info* info) => DanteApi.cmm_info_max_dante_networks(info);

    internal static uint cmm_client_connect(cmm_client* client) => DanteApi.cmm_client_connect(client);

    /// <summary>
    /// name is a NUL-terminated byte string.
    /// </summary>
    internal static uint cmm_client_init(cmm_client* client, sbyte* name) => DanteApi.cmm_client_init(client, name);

    internal static cmm_config* cmm_state_get_pending_config(cmm_state* state) => DanteApi.cmm_state_get_pending_config(state);

    internal static uint cmm_client_has_active_request(cmm_client* client) => DanteApi.cmm_client_has_active_request(client);

    /// <summary>
    /// Interfaces in a config are indexed by ushort, up to cmm_config_num_interfaces.
    /// </summary>
    internal static cmm_interface* cmm_config_interface_at_index(cmm_config* config, ushort index) => DanteApi.cmm_config_interface_at_index(config, index);

    internal static void cmm_client_delete(cmm_client* client) => DanteApi.cmm_client_delete(client);

    internal static cmm_config* cmm_state_get_current_config(cmm_state* state) => DanteApi.cmm_state_get_current_config(state);

    /// <summary>
    /// Looks an interface up by name as a UTF-16 char*, not the byte strings most calls here use;
    /// cmm_interface_get_name returns names in the same char* form.
    /// </summary>
    internal static cmm_interface* cmm_options_interface_with_name(cmm_options* options, char* name) => DanteApi.cmm_options_interface_with_name(options, name);

    internal static cmm_state* cmm_client_get_system_state(cmm_client* client) => DanteApi.cmm_client_get_system_state(client);

    internal static ushort cmm_config_num_interfaces(cmm_config* config) => DanteApi.cmm_config_num_interfaces(config);

    internal static ushort cmm_options_num_interfaces(cmm_options* options) => DanteApi.cmm_options_num_interfaces(options);

    internal static cmm_interface* cmm_options_interface_at_index(cmm_options* options, ushort index) => DanteApi.cmm_options_interface_at_index(options, index);

    internal static cmm_connection_state_t cmm_client_get_connection_state(cmm_client* client) => DanteApi.cmm_client_get_connection_state(client);

    internal static cmm_client* cmm_client_new_dapi(dapi* api) => DanteApi.cmm_client_new_dapi(api);

    internal static void cmm_client_terminate(cmm_client* client) => DanteApi.cmm_client_terminate(client);

    internal static uint cmm_client_cancel_active_request(cmm_client* client) => DanteApi.cmm_client_cancel_active_request(client);

    /// <summary>
    /// Returns a UTF-16 char* name, the form cmm_options_interface_with_name and
    /// dr_device_open_config_enable_interface_by_name take.
    /// </summary>
    internal static char* cmm_interface_get_name(cmm_interface* networkInterface) => DanteApi.cmm_interface_get_name(networkInterface);

    internal static cmm_info* cmm_client_get_system_info(cmm_client* client) => DanteApi.cmm_client_get_system_info(client);

    internal static uint cmm_client_disconnect(cmm_client* client) => DanteApi.cmm_client_disconnect(client);

    internal static cmm_options* cmm_client_get_system_options(cmm_client* client) => DanteApi.cmm_client_get_system_options(client);

    internal static uint cmm_config_add_null_interface(cmm_config* config) => DanteApi.cmm_config_add_null_interface(config);

    /// <summary>
    /// The MAC address comes back as a byte pointer, the form cmm_config_add_interface takes
    /// together with an options pointer.
    /// </summary>
    internal static byte* cmm_interface_get_mac_address(cmm_interface* networkInterface) => DanteApi.cmm_interface_get_mac_address(networkInterface);

    internal static uint cmm_interface_is_configured(cmm_interface* networkInterface) => DanteApi.cmm_interface_is_configured(networkInterface);

    internal static uint cmm_config_add_interface(cmm_config* config, cmm_options* options, byte* macAddress) => DanteApi.cmm_config_add_interface(config, options, macAddress);

    /// <summary>
    /// Master status gives per-port states by uint index, a ushort port count and the clock
    /// subdomain name.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort conmon_fenrovo_master_status_port_state_at_index(conmon_message_body_t* body, uint index);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort conmon_fenrovo_master_status_num_ports(conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* conmon_fenrovo_master_status_get_clock_subdomain_name(conmon_message_body_t* body);

    /// <summary>
    /// Writes the head's instance id into caller storage rather than returning a pointer, unlike
    /// conmon_client_get_instance_id.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern void conmon_message_head_get_instance_id(conmon_message_head* head, dante_instance_id* instanceId);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort conmon_message_head_get_process_id(conmon_message_head* head);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort conmon_message_head_get_seqnum(conmon_message_head* head);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern dante_device_id* conmon_message_head_get_source_id(conmon_message_head* head);

    /// <summary>
    /// Interface status accessors, like the ifstats ones, take the interface entry first and the
    /// body second; addresses and masks are raw uints.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint conmon_fenrovo_interface_get_dns_server(conmon_fenrovo_interface* networkInterface, conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern conmon_fenrovo_interface* conmon_fenrovo_interface_status_interface_at_index(conmon_message_body_t* body, ushort index);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint conmon_fenrovo_interface_get_netmask(conmon_fenrovo_interface* networkInterface, conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint conmon_fenrovo_interface_get_ip_address(conmon_fenrovo_interface* networkInterface, conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint conmon_fenrovo_interface_get_link_speed(conmon_fenrovo_interface* networkInterface, conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint conmon_fenrovo_interface_get_gateway(conmon_fenrovo_interface* networkInterface, conmon_message_body_t* body);

    /// <summary>
    /// The MAC address comes back as a byte pointer.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern byte* conmon_fenrovo_interface_get_mac_address(conmon_fenrovo_interface* networkInterface, conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort conmon_fenrovo_interface_get_flags(conmon_fenrovo_interface* networkInterface, conmon_message_body_t* body);

    /// <summary>
    /// The sample-rate control init, set_rate and get_size calls work on one caller buffer; the
    /// rate is a uint, the same type as the rates read from sample-rate status.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort conmon_fenrovo_srate_control_get_size(conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern void conmon_fenrovo_srate_control_set_rate(conmon_message_body_t* body, uint rate);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern void conmon_fenrovo_init_srate_control(conmon_message_body_t* body, uint size);

    /// <summary>
    /// Switch VLAN configs are indexed by ushort, up to
    /// conmon_fenrovo_switch_vlan_status_num_configs, and each config accessor also takes the body.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern conmon_fenrovo_switch_vlan_config* conmon_fenrovo_switch_vlan_status_config_at_index(conmon_message_body_t* body, ushort index);

    /// <summary>
    /// The mask is a raw uint for one vlanIndex; vlanIndex is a ushort, like the max_vlans count
    /// above.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint conmon_fenrovo_switch_vlan_config_get_vlan_port_mask(conmon_fenrovo_switch_vlan_config* config, ushort vlanIndex, conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* conmon_fenrovo_switch_vlan_config_get_name(conmon_fenrovo_switch_vlan_config* config, conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort conmon_fenrovo_switch_vlan_config_get_id(conmon_fenrovo_switch_vlan_config* config, conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern void conmon_fenrovo_switch_vlan_control_set_config_id(conmon_message_body_t* body, ushort configId);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort conmon_fenrovo_switch_vlan_control_get_size(conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern void conmon_fenrovo_init_switch_vlan_control(conmon_message_body_t* body, uint size);

    /// <summary>
    /// System reset control follows the same init and get_size pattern; the mode is a raw ushort.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort conmon_fenrovo_sys_reset_control_get_size(conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern void conmon_fenrovo_init_sys_reset_control(conmon_message_body_t* body, uint size);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern void conmon_fenrovo_sys_reset_control_set_mode(conmon_message_body_t* body, ushort mode);

    /// <summary>
    /// Unicast clocking ports have their own pointer type, and their accessors take the port first
    /// and the body second.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern conmon_fenrovo_unicast_port_status* conmon_fenrovo_unicast_clocking_status_port_at_index(conmon_message_body_t* body, ushort index);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort conmon_fenrovo_unicast_port_status_max_devices(conmon_fenrovo_unicast_port_status* port, conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort conmon_fenrovo_unicast_port_status_num_devices(conmon_fenrovo_unicast_port_status* port, conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort conmon_fenrovo_unicast_clocking_status_num_ports(conmon_message_body_t* body);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort conmon_fenrovo_unicast_port_status_get_port_state(conmon_fenrovo_unicast_port_status* port, conmon_message_body_t* body);

    /// <summary>
    /// Both uuids are passed by value, so the managed struct layout must match the native one
    /// exactly.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern int dante_domain_uuid_cmp(dante_domain_uuid first, dante_domain_uuid second);

    /// <summary>
    /// Fills a dante_sockets set and a timeval, both in caller storage.
    /// </summary>
    internal static uint dante_runtime_get_sockets_and_timeout(dante_runtime* runtime, dante_sockets* sockets, timeval* timeout) => DanteApi.dante_runtime_get_sockets_and_timeout(runtime, sockets, timeout);

    /// <summary>
    /// Winsock select. On Windows the first parameter is ignored and kept only for compatibility.
    /// The result is the count of ready sockets, 0 on timeout and -1 on error, and a null timeout
    /// waits without limit.
    /// </summary>
    [DllImport("ws2_32.dll", EntryPoint = "select", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern int select(int maxDescriptor, fd_set* readSet, fd_set* writeSet, fd_set* exceptSet, timeval* timeout);

    // Sleeps in managed code, so the runtime loop also runs where kernel32 does not.
    internal static uint SleepEx(uint milliseconds, int alertable) { System.Threading.Thread.Sleep((int)milliseconds); return 0; }

    /// <summary>
    /// Converts a system error number into the library's uint form; aud_system_error_get_last below
    /// returns such a number.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint aud_error_from_system_error(uint systemError);

    /// <summary>
    /// Takes a socket set of the dante_sockets type that dante_runtime_get_sockets_and_timeout
    /// fills.
    /// </summary>
    internal static uint dante_runtime_process_with_sockets(dante_runtime* runtime, dante_sockets* sockets) => DanteApi.dante_runtime_process_with_sockets(runtime, sockets);

    /// <summary>
    /// Reaches the runtime from a dapi handle, just as dapi_get_domain_handler reaches the domain
    /// handler.
    /// </summary>
    internal static dante_runtime* dapi_get_runtime(dapi* api) => DanteApi.dapi_get_runtime(api);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint aud_system_error_get_last();

    /// <summary>
    /// Writes a timestamp into a caller-supplied timeval.
    /// </summary>
    internal static uint aud_utime_get_for_timing(timeval* time) => DanteApi.aud_utime_get_for_timing(time);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint dante_runtime_sockets_have_changed(dante_runtime* runtime);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint dante_runtime_process(dante_runtime* runtime);

    internal static void dapi_delete(dapi* api) => DanteApi.dapi_delete(api);

    /// <summary>
    /// Writes the new API handle through dapi**; that handle is the type taken by the browse,
    /// conmon, cmm and routing *_new_dapi constructors.
    /// </summary>
    internal static uint dapi_new(dapi** api) => DanteApi.dapi_new(api);

    /// <summary>
    /// Returns the library's version as a byte string, with no handle needed.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* dapi_version_info__version_str();

    /// <summary>
    /// The domain uuid is passed by value here, as in dante_domain_uuid_cmp.
    /// </summary>
    internal static uint dante_domain_handler_set_current_domain_by_uuid(dante_domain_handler* handler, dante_domain_uuid uuid) => DanteApi.dante_domain_handler_set_current_domain_by_uuid(handler, uuid);

    /// <summary>
    /// Change flags and the error code are read from a ddh_changes pointer, the type
    /// OnDomainHandlerEvent receives.
    /// </summary>
    internal static uint ddh_changes_get_change_flags(ddh_changes* changes) => DanteApi.ddh_changes_get_change_flags(changes);

    /// <summary>
    /// host is a byte string and port a ushort; dante_domain_handler_get_host returns both through
    /// out parameters.
    /// </summary>
    internal static uint dante_domain_handler_set_manual_ddm(dante_domain_handler* handler, sbyte* host, ushort port) => DanteApi.dante_domain_handler_set_manual_ddm(handler, host, port);

    internal static ddh_state dante_domain_handler_get_state(dante_domain_handler* handler) => DanteApi.dante_domain_handler_get_state(handler);

    internal static uint dante_domain_handler_disconnect(dante_domain_handler* handler) => DanteApi.dante_domain_handler_disconnect(handler);

    /// <summary>
    /// Writes a byte-string pointer and a port through two out parameters.
    /// </summary>
    internal static uint dante_domain_handler_get_host(dante_domain_handler* handler, sbyte** host, ushort* port) => DanteApi.dante_domain_handler_get_host(handler, host, port);

    internal static dante_domain_handler* dapi_get_domain_handler(dapi* api) => DanteApi.dapi_get_domain_handler(api);

    /// <summary>
    /// Returns a dante_domain_info by value, so the caller gets its own copy of the struct.
    /// </summary>
    internal static dante_domain_info dante_domain_handler_get_current_domain(dante_domain_handler* handler) => DanteApi.dante_domain_handler_get_current_domain(handler);

    internal static uint dante_domain_handler_stop_discovery(dante_domain_handler* handler) => DanteApi.dante_domain_handler_stop_discovery(handler);

    internal static uint ddh_changes_get_error_code(ddh_changes* changes) => DanteApi.ddh_changes_get_error_code(changes);

    /// <summary>
    /// permission is a raw ushort, deviceName is a byte string, and the uint answer is raw.
    /// </summary>
    internal static uint dante_domain_handler_has_write_permission(dante_domain_handler* handler, ushort permission, sbyte* deviceName) => DanteApi.dante_domain_handler_has_write_permission(handler, permission, deviceName);

    /// <summary>
    /// OnDomainHandlerEvent uses this to go from a change record to its handler, and traces a null
    /// result as an error.
    /// </summary>
    internal static dante_domain_handler* ddh_changes_get_domain_handler(ddh_changes* changes) => DanteApi.ddh_changes_get_domain_handler(changes);

    /// <summary>
    /// The count for dante_domain_handler_available_domain_at_index, which takes a uint index.
    /// </summary>
    internal static uint dante_domain_handler_num_available_domains(dante_domain_handler* handler) => DanteApi.dante_domain_handler_num_available_domains(handler);

    /// <summary>
    /// Username and password are passed as two NUL-terminated byte strings that must stay in native
    /// memory for the call.
    /// </summary>
    internal static uint dante_domain_handler_connect(dante_domain_handler* handler, sbyte* username, sbyte* password) => DanteApi.dante_domain_handler_connect(handler, username, password);

    internal static uint dante_domain_handler_set_current_domain_by_name(dante_domain_handler* handler, sbyte* name) => DanteApi.dante_domain_handler_set_current_domain_by_name(handler, name);

    internal static dante_domain_info dante_domain_handler_available_domain_at_index(dante_domain_handler* handler, uint index) => DanteApi.dante_domain_handler_available_domain_at_index(handler, index);

    /// <summary>
    /// Writes a discovery id through a uint pointer.
    /// </summary>
    internal static uint dante_domain_handler_start_discovery(dante_domain_handler* handler, uint* discoveryId) => DanteApi.dante_domain_handler_start_discovery(handler, discoveryId);

    /// <summary>
    /// Format queries take dante_formats pointers, such as those dr_rxchannel_get_formats and
    /// dr_txchannel_get_formats return.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort dante_formats_get_native_pcm(dante_formats* formats);

    /// <summary>
    /// Takes two format sets and writes the chosen dante_format into caller storage;
    /// dante_formats_get_preferred_encoding takes the same two sets and returns only an encoding.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint dante_formats_get_preferred_format(dante_formats* first, dante_formats* second, dante_format* format);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint dante_formats_get_samplerate(dante_formats* formats);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint dante_formats_has_format(dante_formats* formats, dante_format* format);

    /// <summary>
    /// Non-PCM encodings are read by uint index, up to the ushort
    /// dante_formats_num_non_pcm_encodings.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort dante_formats_non_pcm_encoding_at_index(dante_formats* formats, uint index);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort dante_formats_get_preferred_encoding(dante_formats* first, dante_formats* second);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort dante_formats_num_non_pcm_encodings(dante_formats* formats);

    /// <summary>
    /// Takes a receive-flow config of the type dr_rxflow_config_new_rensavia67_multicast writes,
    /// together with an SDP descriptor.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint dr_rxflow_config_set_rensavia67_params_from_sap(dr_rxflow_config* config, dante_sdp_descriptor* sdp);

    /// <summary>
    /// Channel counts are ushorts, matching the ushort counts that dr_device_get_txchannels and
    /// dr_device_get_rxchannels write.
    /// </summary>
    internal static ushort dr_device_num_txchannels(dr_device* device) => DanteApi.dr_device_num_txchannels(device);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* dr_device_get_clock_subdomain_name(dr_device* device);

    /// <summary>
    /// Writes the flow class through a ushort pointer.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint dr_rxflow_get_flow_class(dr_handle* flow, ushort* flowClass);

    /// <summary>
    /// config is a dr_device_open, the type dr_device_open_config_new returns; the opened device
    /// comes back through dr_device**.
    /// </summary>
    internal static uint dr_device_open_with_config(dr_devices* devices, dr_device_open* config, dr_device** device) => DanteApi.dr_device_open_with_config(devices, config, device);

    /// <summary>
    /// The flow count is a ushort, the bound for the ushort index that dr_device_rxflow_at_index
    /// takes.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort dr_device_num_rxflows(dr_device* device);

    /// <summary>
    /// requestId has the void* form that routing request responses carry, as in
    /// OnRoutingDeviceRequestResponse.
    /// </summary>
    internal static uint dr_device_is_request_active(dr_device* device, void* requestId) => DanteApi.dr_device_is_request_active(device, requestId);

    /// <summary>
    /// Creates an open config from a byte-string device name; dr_device_open_config_free takes the
    /// same pointer type.
    /// </summary>
    internal static dr_device_open* dr_device_open_config_new(sbyte* name) => DanteApi.dr_device_open_config_new(name);

    internal static void dr_device_open_config_free(dr_device_open* config) => DanteApi.dr_device_open_config_free(config);

    /// <summary>
    /// component names the part of the device to mark; dr_device_is_component_stale takes the same
    /// component type.
    /// </summary>
    internal static void dr_device_mark_component_stale(dr_device* device, dr_device_component_t component) => DanteApi.dr_device_mark_component_stale(device, component);

    /// <summary>
    /// Status flags come back through a uint out parameter.
    /// </summary>
    internal static uint dr_device_get_status_flags(dr_device* device, uint* flags) => DanteApi.dr_device_get_status_flags(device, flags);

    /// <summary>
    /// count is passed by pointer alongside a caller array of dante_ipv4_address.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint dr_device_get_addresses(dr_device* device, uint* count, dante_ipv4_address* addresses);

    internal static dr_device_state_t dr_device_get_state(dr_device* device) => DanteApi.dr_device_get_state(device);

    /// <summary>
    /// Takes a config of the type dr_rxflow_config_new_rensavia67_multicast writes.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint dr_rxflow_config_discard(dr_rxflow_config* config);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint dr_rxflow_release(dr_handle** flow);

    /// <summary>
    /// flowId and numSlots are ushorts, and the new config is written through dr_rxflow_config**.
    /// Channels are then added with dr_rxflow_config_add_rensavia67_channel at a ushort slot.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint dr_rxflow_config_new_rensavia67_multicast(dr_device* device, ushort flowId, ushort numSlots, dr_rxflow_config** config);

    /// <summary>
    /// Writes a flow handle through dr_handle**, the handle type dr_rxflow_release takes by
    /// address.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint dr_device_rxflow_at_index(dr_device* device, ushort index, dr_handle** flow);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint dr_device_cancel_request(dr_device* device, void* requestId);

    /// <summary>
    /// Writes the session id through a ulong pointer, matching the ulong that
    /// dante_sdp_get_session_id returns.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint dr_rxflow_get_rensavia67_sdp_session_id(dr_handle* flow, ulong* sessionId);

    /// <summary>
    /// Copies one byte-string name into another; the destination buffer belongs to the caller.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint dante_name_copy(sbyte* destination, sbyte* source);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint dr_rxflow_get_id(dr_handle* flow, ushort* id);

    internal static ushort dr_device_num_rxchannels(dr_device* device) => DanteApi.dr_device_num_rxchannels(device);

    internal static uint dr_device_is_component_stale(dr_device* device, dr_device_component_t component) => DanteApi.dr_device_is_component_stale(device, component);

    internal static void dr_device_close(dr_device* device) => DanteApi.dr_device_close(device);

    /// <summary>
    /// The error state is read in two parts: the action as a byte string here, and the error as a
    /// raw uint from dr_device_get_error_state_error.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* dr_device_get_error_state_action(dr_device* device);

    /// <summary>
    /// Writes a ushort count and, through dr_rxchannel***, a pointer to an array of channel
    /// pointers.
    /// </summary>
    internal static uint dr_device_get_rxchannels(dr_device* device, ushort* count, dr_rxchannel*** channels) => DanteApi.dr_device_get_rxchannels(device, count, channels);

    /// <summary>
    /// Loopback support, loopback state and the two RTP queries each give a raw uint answer from a
    /// separate call.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint dr_device_has_network_loopback(dr_device* device);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint dr_device_get_network_loopback(dr_device* device);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint dr_device_is_rtp_enabled(dr_device* device);

    internal static ushort dr_device_num_interfaces(dr_device* device) => DanteApi.dr_device_num_interfaces(device);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint dr_device_is_rtp_supported(dr_device* device);

    /// <summary>
    /// index picks the interface slot, and interfaceName is a UTF-16 char* of the kind
    /// cmm_interface_get_name returns.
    /// </summary>
    internal static void dr_device_open_config_enable_interface_by_name(dr_device_open* config, uint index, char* interfaceName) => DanteApi.dr_device_open_config_enable_interface_by_name(config, index, interfaceName);

    internal static uint dr_device_close_rename(dr_device* device, sbyte* newName) => DanteApi.dr_device_close_rename(device, newName);

    /// <summary>
    /// The transmit counterpart of dr_device_get_rxchannels, writing a count and a dr_txchannel***
    /// the same way.
    /// </summary>
    internal static uint dr_device_get_txchannels(dr_device* device, ushort* count, dr_txchannel*** channels) => DanteApi.dr_device_get_txchannels(device, count, channels);

    /// <summary>
    /// Writes the protocol version into a caller-supplied dante_version, like cmm_info_get_version.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint dr_device_get_protocol_version(dr_device* device, dante_version* version);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint dr_device_get_error_state_error(dr_device* device);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint dr_rxflow_config_add_rensavia67_channel(dr_rxflow_config* config, dr_rxchannel* channel, ushort slot);

    /// <summary>
    /// Deletes the devices set that dr_devices_new_dapi wrote, taking its pointer.
    /// </summary>
    internal static uint dr_devices_delete(dr_devices* devices) => DanteApi.dr_devices_delete(devices);

    /// <summary>
    /// Needs a dapi handle of the kind dapi_new writes; the devices set comes back through
    /// dr_devices**.
    /// </summary>
    internal static uint dr_devices_new_dapi(dapi* api, dr_devices** devices) => DanteApi.dr_devices_new_dapi(api, devices);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint dr_devices_set_num_handles(dr_devices* devices, uint count);

    internal static uint dr_devices_num_requests_pending(dr_devices* devices) => DanteApi.dr_devices_num_requests_pending(devices);

    /// <summary>
    /// The routing request limit and its getter below are both raw uints.
    /// </summary>
    internal static uint dr_devices_set_request_limit(dr_devices* devices, uint limit) => DanteApi.dr_devices_set_request_limit(devices, limit);

    internal static uint dr_devices_get_request_limit(dr_devices* devices) => DanteApi.dr_devices_get_request_limit(devices);

    /// <summary>
    /// Answers through a uint out parameter and leaves the return value for the call's own result.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint dr_device_can_rename(dr_device* device, uint* canRename);

    /// <summary>
    /// The four name accessors (name, actual, connect and advertised) each return a byte string.
    /// </summary>
    internal static sbyte* dr_device_get_name(dr_device* device) => DanteApi.dr_device_get_name(device);

    internal static sbyte* dr_device_get_actual_name(dr_device* device) => DanteApi.dr_device_get_actual_name(device);

    internal static sbyte* dr_device_get_connect_name(dr_device* device) => DanteApi.dr_device_get_connect_name(device);

    internal static sbyte* dr_device_get_advertised_name(dr_device* device) => DanteApi.dr_device_get_advertised_name(device);

    /// <summary>
    /// Latency getters return uints and carry an _us suffix, frames-per-packet getters return
    /// ushorts, and the receive and transmit sides have separate getters.
    /// </summary>
    internal static uint dr_device_get_rx_latency_network_us(dr_device* device) => DanteApi.dr_device_get_rx_latency_network_us(device);

    internal static ushort dr_device_get_rx_fpp_min(dr_device* device) => DanteApi.dr_device_get_rx_fpp_min(device);

    internal static uint dr_device_get_rx_latency_min_us(dr_device* device) => DanteApi.dr_device_get_rx_latency_min_us(device);

    internal static uint dr_device_get_rx_latency_max_us(dr_device* device) => DanteApi.dr_device_get_rx_latency_max_us(device);

    internal static ushort dr_device_get_rx_fpp(dr_device* device) => DanteApi.dr_device_get_rx_fpp(device);

    internal static uint dr_device_get_rx_latency_us(dr_device* device) => DanteApi.dr_device_get_rx_latency_us(device);

    internal static ushort dr_device_get_tx_fpp(dr_device* device) => DanteApi.dr_device_get_tx_fpp(device);

    internal static uint dr_device_get_tx_latency_us(dr_device* device) => DanteApi.dr_device_get_tx_latency_us(device);

    internal static uint dr_device_get_tx_latency_min_us(dr_device* device) => DanteApi.dr_device_get_tx_latency_min_us(device);

    /// <summary>
    /// Goes from a channel back to its native device. GetHostDevice reaches a managed device from a
    /// receive channel through RoutingDevice.Instances instead.
    /// </summary>
    internal static dr_device* dr_rxchannel_get_device(dr_rxchannel* channel) => DanteApi.dr_rxchannel_get_device(channel);

    /// <summary>
    /// Writes a flow handle through dr_handle** for the given channel.
    /// </summary>
    internal static uint dr_device_rxflow_with_channel(dr_device* device, dr_rxchannel* channel, dr_handle** flow) => DanteApi.dr_device_rxflow_with_channel(device, channel, flow);

    /// <summary>
    /// The slot id is a ushort, the same type as the slot that
    /// dr_rxflow_config_add_rensavia67_channel takes.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern ushort dr_rxchannel_get_flow_slot_id(dr_rxchannel* channel);

    /// <summary>
    /// Returns a formats set of the kind the dante_formats_ queries above read.
    /// </summary>
    internal static dante_formats* dr_rxchannel_get_formats(dr_rxchannel* channel) => DanteApi.dr_rxchannel_get_formats(channel);

    /// <summary>
    /// Channel ids are ushorts on both receive and transmit channels.
    /// </summary>
    internal static ushort dr_rxchannel_get_id(dr_rxchannel* channel) => DanteApi.dr_rxchannel_get_id(channel);

    internal static uint dr_rxchannel_is_muted(dr_rxchannel* channel) => DanteApi.dr_rxchannel_is_muted(channel);

    internal static sbyte* dr_rxchannel_get_subscription_channel(dr_rxchannel* channel) => DanteApi.dr_rxchannel_get_subscription_channel(channel);

    internal static sbyte* dr_rxchannel_get_name(dr_rxchannel* channel) => DanteApi.dr_rxchannel_get_name(channel);

    /// <summary>
    /// Marking a channel stale and reading its stale state (dr_rxchannel_is_stale) are separate
    /// calls.
    /// </summary>
    internal static void dr_rxchannel_mark_stale(dr_rxchannel* channel) => DanteApi.dr_rxchannel_mark_stale(channel);

    /// <summary>
    /// Uses the same _us suffix as the device latency getters.
    /// </summary>
    internal static uint dr_rxchannel_get_subscription_latency_us(dr_rxchannel* channel) => DanteApi.dr_rxchannel_get_subscription_latency_us(channel);

    /// <summary>
    /// Imported directly, unlike its forwarded neighbours; it answers with a raw uint.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern uint dr_rxchannel_can_subscribe_to_self(dr_rxchannel* channel);

    /// <summary>
    /// The active and available connection counts are bytes, so each ranges from 0 to 255.
    /// </summary>
    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern byte dr_rxchannel_get_connections_active(dr_rxchannel* channel);

    internal static uint dr_rxchannel_is_stale(dr_rxchannel* channel) => DanteApi.dr_rxchannel_is_stale(channel);

    internal static sbyte* dr_rxchannel_get_subscription(dr_rxchannel* channel) => DanteApi.dr_rxchannel_get_subscription(channel);

    internal static sbyte* dr_rxchannel_get_subscription_device(dr_rxchannel* channel) => DanteApi.dr_rxchannel_get_subscription_device(channel);

    /// <summary>
    /// The status comes back as a raw byte code.
    /// </summary>
    internal static byte dr_rxchannel_get_status(dr_rxchannel* channel) => DanteApi.dr_rxchannel_get_status(channel);

    [DllImport(DanteLibrary, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern byte dr_rxchannel_get_connections_available(dr_rxchannel* channel);

    /// <summary>
    /// The transmit channel accessors mirror the receive ones: id, names, formats, mute and stale
    /// state.
    /// </summary>
    internal static sbyte* dr_txchannel_get_default_name(dr_txchannel* channel) => DanteApi.dr_txchannel_get_default_name(channel);

    internal static dr_device* dr_txchannel_get_device(dr_txchannel* channel) => DanteApi.dr_txchannel_get_device(channel);

    internal static uint dr_txchannel_is_stale(dr_txchannel* channel) => DanteApi.dr_txchannel_is_stale(channel);

    /// <summary>
    /// Transmit channels have an enabled state that the receive accessors do not.
    /// </summary>
    internal static uint dr_txchannel_is_enabled(dr_txchannel* channel) => DanteApi.dr_txchannel_is_enabled(channel);

    internal static dante_formats* dr_txchannel_get_formats(dr_txchannel* channel) => DanteApi.dr_txchannel_get_formats(channel);

    internal static uint dr_txchannel_is_muted(dr_txchannel* channel) => DanteApi.dr_txchannel_is_muted(channel);

    internal static ushort dr_txchannel_get_id(dr_txchannel* channel) => DanteApi.dr_txchannel_get_id(channel);

    internal static void dr_txchannel_mark_stale(dr_txchannel* channel) => DanteApi.dr_txchannel_mark_stale(channel);

    internal static sbyte* dr_txchannel_get_name(dr_txchannel* channel) => DanteApi.dr_txchannel_get_name(channel);

    // A channel's labels and names: the library declares no call for them here, so these names are
    // this build's own, forwarded to the stand-in. A transmit channel's labels are read by count and
    // index, as a browsed channel's are; setting a label makes it the channel's only label; a null
    // name gives a channel its default name. Each change is told as the device's channels change.

    internal static uint dr_txchannel_get_num_labels(dr_txchannel* channel) => DanteApi.dr_txchannel_get_num_labels(channel);

    internal static sbyte* dr_txchannel_get_label_at_index(dr_txchannel* channel, uint index) => DanteApi.dr_txchannel_get_label_at_index(channel, index);

    internal static uint dr_txchannel_set_label(dr_txchannel* channel, sbyte* label) => DanteApi.dr_txchannel_set_label(channel, label);

    internal static uint dr_txchannel_remove_labels(dr_txchannel* channel) => DanteApi.dr_txchannel_remove_labels(channel);

    internal static uint dr_txchannel_set_name(dr_txchannel* channel, sbyte* name) => DanteApi.dr_txchannel_set_name(channel, name);

    /// <summary>
    /// The receive-channel counterpart of dr_txchannel_set_name, taking the name the same way.
    /// </summary>
    internal static uint dr_rxchannel_set_name(dr_rxchannel* channel, sbyte* name) => DanteApi.dr_rxchannel_set_name(channel, name);

    // This build's own names for setting receive channels' subscriptions (SolteRen declares none): a
    // batch of Dante subscriptions of one device, and one channel's RENSAVIA67 subscription.
    internal static uint dr_device_set_subscriptions(dr_device* device, ushort count, dr_batch_subscription* subscriptions) => DanteApi.dr_device_set_subscriptions(device, count, subscriptions);

    /// <summary>
    /// sdpGuid is a byte string, and slot is a ushort like the slot
    /// dr_rxflow_config_add_rensavia67_channel takes.
    /// </summary>
    internal static uint dr_rxchannel_set_rensavia67_subscription(dr_rxchannel* channel, sbyte* sdpGuid, ushort slot) => DanteApi.dr_rxchannel_set_rensavia67_subscription(channel, sdpGuid, slot);

    /// <summary>
    /// A blocking kernel32 sleep, declared beside the managed SleepEx above; its milliseconds
    /// parameter is a uint.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "Sleep", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void Sleep(uint milliseconds);

    // The library's callback registrations, made by the owners of its objects when they start.
    internal static void db_browse_set_network_changed_callback(db_browse* browse, db_browse_network_changed_fn callback) => DanteApi.db_browse_set_network_changed_callback(browse, callback);

    /// <summary>
    /// Callback setters take the library's delegate types; as forwarders, they pass the delegate to
    /// DanteApi unchanged.
    /// </summary>
    internal static void db_browse_set_node_changed_callback(db_browse* browse, db_browse_node_changed_fn callback) => DanteApi.db_browse_set_node_changed_callback(browse, callback);

    internal static void dr_devices_set_device_changed_callback(dr_devices* devices, dr_device_changed_fn callback) => DanteApi.dr_devices_set_device_changed_callback(devices, callback);

    internal static void conmon_client_set_connection_state_changed_callback(conmon_client* client, conmon_client_connection_state_changed_fn callback) => DanteApi.conmon_client_set_connection_state_changed_callback(client, callback);

    internal static void dante_domain_handler_set_event_callback(dante_domain_handler* handler, ddh_event_fn callback) => DanteApi.dante_domain_handler_set_event_callback(handler, callback);

    #endregion

    #region String helpers

    /// <summary>
    /// Returns the number of wide characters (including the terminator) needed for a multi-byte string.
    /// </summary>
    internal static ulong GetWideCharCount(sbyte* str, ulong count)
    {
        // MultiByteToWideChar takes an int length, so larger counts are refused before the cast.
        // Without this check, (int)count would wrap; for example, 2147483648 would become
        // int.MinValue.
        if (count > int.MaxValue)
            throw new ArgumentOutOfRangeException("Size of string exceeds INT_MAX.");

        // 3 = CP_THREAD_ACP
        ulong length = (ulong)MultiByteToWideChar(3u, 0u, str, (int)count, null, 0);
        // A zero result counts as failure only when there was input. For count 0 the call also
        // returns 0, and the method then returns 1, room for the terminator alone.
        if (length == 0 && count != 0)
            throw new ArgumentException("Conversion from MultiByte to WideChar failed.  Please check the content of the string and/or locale settings.");

        // The converted length covers exactly count bytes, so it includes a terminator only if
        // those bytes contain one; the +1 adds it. For example, "abc" with count 3 converts to 3
        // wide characters and the method returns 4.
        return length + 1;
    }

    /// <summary>
    /// Reinterprets a native uint error through int as a SolteRen.Result, and ResultToString casts
    /// it back. The bits survive both casts: 0xFFFFFFFF becomes -1 and then 0xFFFFFFFF again.
    /// </summary>
    internal static string GetResultMessage(uint error)
    {
        return ResultToString((SolteRen.Result)(int)error);
    }

    /// <summary>
    /// The library's text for a result code.
    /// </summary>
    internal static string ResultToString(SolteRen.Result result)
    {
        // The buffer lives on this method's stack, so the text must be copied out before the
        // method returns; new string(sbyte*) makes that copy.
        sbyte* buffer = stackalloc sbyte[256];
        // aud_error_message returns the pointer to read from, which need not be the buffer itself;
        // either way, new string reads up to the first NUL.
        return new string(aud_error_message((uint)result, buffer));
    }

    #endregion

    #region Memory

    /// <summary>
    /// Allocates a native buffer of the given size, to be released with FreeMemory.
    /// </summary>
    internal static void* AllocateMemory(ulong size)
    {
        // AllocHGlobal returns uninitialized memory and throws OutOfMemoryException instead of
        // returning null. Callers need no null check, but they must write every byte they later
        // read, as NewVendorId does.
        return Marshal.AllocHGlobal(new IntPtr((long)size)).ToPointer();
    }

    /// <summary>
    /// Only memory from AllocateMemory may be passed here, since FreeHGlobal releases only what
    /// AllocHGlobal allocated.
    /// </summary>
    internal static void FreeMemory(void* memory)
    {
        Marshal.FreeHGlobal(new IntPtr(memory));
    }

    #endregion

    #region Browsing

    /// <summary>
    /// The native browse pointer, wrapped in an IntPtr, is the key into Browser.Instances. The
    /// handler reaches a Browser only if one was registered under that pointer; otherwise the event
    /// is traced and dropped.
    /// </summary>
    internal static void OnBrowseNetworkChanged(db_browse* browseId)
    {
        // Every exception is caught and traced, so none unwinds back into the code that raised the
        // callback.
        try
        {
            Browser browser = Browser.Instances.Get(new IntPtr(browseId));
            if (browser != null)
                browser.HandleNetworkChanged();
            else
                Browser.Trace.TraceEvent(TraceEventType.Error, 0, "Browse_NetworkChangedHandler: browser is nullptr");
        }
        catch (Exception ex)
        {
            Browser.Trace.TraceEvent(TraceEventType.Error, 0, "Browse_NetworkChangedHandler: failed with " + ex);
        }
    }

    /// <summary>
    /// Same lookup as OnBrowseNetworkChanged; nodeId and change are passed on to the Browser as
    /// received.
    /// </summary>
    internal static void OnBrowseNodeChanged(db_browse* browseId, db_node_t* nodeId, db_node_change_t change)
    {
        try
        {
            Browser browser = Browser.Instances.Get(new IntPtr(browseId));
            if (browser != null)
                browser.HandleNodeChanged(nodeId, change);
            else
                Browser.Trace.TraceEvent(TraceEventType.Error, 0, "Browse_NodeChangedHandler: browser is nullptr");
        }
        catch (Exception ex)
        {
            Browser.Trace.TraceEvent(TraceEventType.Error, 0, "Browse_NodeChangedHandler: failed with " + ex);
        }
    }

    /// <summary>
    /// The managed node that already wraps a native browse node, or null.
    /// </summary>
    internal static SolteRen.Browsing.NetworkNode hn(db_node_t* nodeId)
    {
        // Dispatches on the node's type tag; nodeId->node is the native object pointer each
        // wrapper type is keyed by. nodeId is dereferenced at once, so it must not be null.
        switch (nodeId->type)
        {
            case db_node_type_t.DB_NODE_TYPE_DEVICE:
                // Devices go through GetValidDevice rather than a plain registry lookup, so the
                // device type applies its own rule to the match.
                return BrowsingDevice.GetValidDevice(new IntPtr(nodeId->node));
            case db_node_type_t.DB_NODE_TYPE_CHANNEL:
                return SolteRen.Browsing.Channel.Instances.Get(new IntPtr(nodeId->node));
            case db_node_type_t.DB_NODE_TYPE_LABEL:
                return SolteRen.Browsing.Label.Instances.Get(new IntPtr(nodeId->node));
            case db_node_type_t.DB_NODE_TYPE_SDP:
                return SolteRen.Browsing.Sdp.Instances.Get(new IntPtr(nodeId->node));
        }
        // Reached for any type the switch does not list, so an unknown type looks the same as a
        // node with no wrapper.
        return null;
    }

    /// <summary>
    /// The managed node for a native browse node that has none yet: an earlier one matched to it,
    /// or a new one, in which case newlyAdded is set.
    /// </summary>
    internal static SolteRen.Browsing.NetworkNode ho(db_node_t* nodeId, ref bool newlyAdded)
    {
        // Unlike hn, this method builds wrappers. Devices and SDP nodes go through
        // RevalidateOrBuild, which handles newlyAdded itself, while channels and labels always get
        // a new wrapper and set the flag. This method never sets newlyAdded to false, so the
        // caller starts it at false.
        switch (nodeId->type)
        {
            case db_node_type_t.DB_NODE_TYPE_DEVICE:
                return BrowsingDevice.RevalidateOrBuild(new IntPtr(nodeId->node), ref newlyAdded);
            case db_node_type_t.DB_NODE_TYPE_CHANNEL:
                // Channel wrappers are never reused here; each call constructs a new Channel for
                // the node pointer.
                newlyAdded = true;
                return new SolteRen.Browsing.Channel(new IntPtr(nodeId->node));
            case db_node_type_t.DB_NODE_TYPE_LABEL:
                newlyAdded = true;
                return new SolteRen.Browsing.Label(new IntPtr(nodeId->node));
            case db_node_type_t.DB_NODE_TYPE_SDP:
                return SolteRen.Browsing.Sdp.RevalidateOrBuild(new IntPtr(nodeId->node), ref newlyAdded);
        }
        // Unknown node types get no wrapper and leave newlyAdded as the caller set it.
        return null;
    }

    /// <summary>
    /// A resource id here is a native browse-device pointer held in an IntPtr. IntPtr.Zero returns
    /// null before any native call, and a null id pointer from the library also gives null.
    /// </summary>
    internal static SolteRen.InstanceId GetInstanceId(IntPtr dapiResourceId)
    {
        // The cast does no check of its own: any nonzero value is used as a device pointer.
        var device = (db_browse_device*)dapiResourceId.ToPointer();
        if (device == null)
            return null;

        dante_instance_id* instanceId = db_browse_device_get_instance_id(device);
        return instanceId != null ? new SolteRen.InstanceId(instanceId) : null;
    }

    /// <summary>
    /// Same null rules as GetInstanceId; the id pointer is cast to byte* for the Id64 constructor.
    /// </summary>
    internal static SolteRen.Id64 GetModelId(IntPtr dapiResourceId)
    {
        var device = (db_browse_device*)dapiResourceId.ToPointer();
        if (device == null)
            return null;

        dante_id64* modelId = db_browse_device_get_model_id(device);
        return modelId != null ? new SolteRen.Id64((byte*)modelId) : null;
    }

    /// <summary>
    /// Same shape as GetModelId, reading the vendor id instead.
    /// </summary>
    internal static SolteRen.Id64 GetVendorId(IntPtr dapiResourceId)
    {
        var device = (db_browse_device*)dapiResourceId.ToPointer();
        if (device == null)
            return null;

        dante_id64* vendorId = db_browse_device_get_vendor_id(device);
        return vendorId != null ? new SolteRen.Id64((byte*)vendorId) : null;
    }

    /// <summary>
    /// Returns null for a zero id or a null name; otherwise new string copies the bytes up to the
    /// first NUL into a managed string.
    /// </summary>
    internal static string GetDeviceName(IntPtr dapiResourceId)
    {
        var device = (db_browse_device*)dapiResourceId.ToPointer();
        if (device == null)
            return null;

        sbyte* name = db_browse_device_get_name(device);
        return name != null ? new string(name) : null;
    }

    /// <summary>
    /// Same handling as GetDeviceName, applied to the default name.
    /// </summary>
    internal static string GetDefaultName(IntPtr dapiResourceId)
    {
        var device = (db_browse_device*)dapiResourceId.ToPointer();
        if (device == null)
            return null;

        sbyte* name = db_browse_device_get_default_name(device);
        return name != null ? new string(name) : null;
    }

    /// <summary>
    /// Router info follows the same null rules as the name readers.
    /// </summary>
    internal static string GetRouterInfo(IntPtr dapiResourceId)
    {
        var device = (db_browse_device*)dapiResourceId.ToPointer();
        if (device == null)
            return null;

        sbyte* routerInfo = db_browse_device_get_router_info(device);
        return routerInfo != null ? new string(routerInfo) : null;
    }

    /// <summary>
    /// Returns whether the given device and the native browse device share the same Dante device id.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsSameDanteDevice(BrowsingDevice device, IntPtr otherDeviceDapiResourceId)
    {
        // Both sides must have an instance id and a device id, and any missing one gives false. So
        // two devices that both lack ids never count as the same.
        SolteRen.InstanceId instanceId = device.DanteInstanceId;
        if (instanceId == null)
            return false;

        SolteRen.DeviceId deviceId = instanceId.DanteDeviceId;
        // The casts make both the null tests and the final match use the == operator that applies
        // to ByteArrayId, whatever DeviceId itself declares.
        if ((SolteRen.ByteArrayId)deviceId == (SolteRen.ByteArrayId)null)
            return false;

        // The other side is read fresh from the native device through GetInstanceId, so a zero
        // resource id also ends in false.
        SolteRen.InstanceId otherInstanceId = GetInstanceId(otherDeviceDapiResourceId);
        if (otherInstanceId == null)
            return false;

        SolteRen.DeviceId otherDeviceId = otherInstanceId.DanteDeviceId;
        if ((SolteRen.ByteArrayId)otherDeviceId == (SolteRen.ByteArrayId)null)
            return false;

        // Only the device-id parts of the two instance ids are compared.
        return (SolteRen.ByteArrayId)deviceId == (SolteRen.ByteArrayId)otherDeviceId;
    }

    #endregion

    #region Connection monitoring

    /// <summary>
    /// The vendor id that Fenrovo's own messages carry: the vendor name, NUL-padded to the id's
    /// eight bytes.
    /// </summary>
    internal static readonly conmon_vendor_id_t* CONMON_VENDOR_ID_FENROVO = NewVendorId("Fenrovo");

    /// <summary>
    /// Copies the low byte of each character into the id and pads the rest with zeros; a name
    /// longer than the id is cut to its size. For example, an 8-byte id given a 10-character name
    /// keeps the first 8 characters, and U+0141 is stored as 0x41.
    /// </summary>
    private static conmon_vendor_id_t* NewVendorId(string vendorName)
    {
        // Native memory from AllocateMemory, which the loop below fills completely because
        // AllocHGlobal leaves it uninitialized.
        var vendorId = (conmon_vendor_id_t*)AllocateMemory((ulong)sizeof(conmon_vendor_id_t));
        // The struct size bounds the loop, so every byte of the id is written.
        for (int i = 0; i < sizeof(conmon_vendor_id_t); ++i)
            vendorId->data[i] = i < vendorName.Length ? (byte)vendorName[i] : (byte)0;
        // The id stays allocated for the life of the process through the static readonly field;
        // nothing here frees it.
        return vendorId;
    }

    /// <summary>
    /// 1 when both vendor ids hold the same bytes, otherwise 0.
    /// </summary>
    internal static uint conmon_vendor_id_equals(conmon_vendor_id_t* one, conmon_vendor_id_t* two)
    {
        // Returns at the first differing byte; if all bytes match, the result is 1, in the same
        // uint style as the native yes/no answers.
        for (int i = 0; i < sizeof(conmon_vendor_id_t); ++i)
        {
            if (one->data[i] != two->data[i])
                return 0;
        }
        return 1;
    }

    /// <summary>
    /// Reads an id set one element at a time into a managed array; an empty set gives an empty
    /// array, not null.
    /// </summary>
    internal static byte[] GetIdBytes(conmon_message_body_t* messageBody)
    {
        ushort count = conmon_fenrovo_id_set_num_elements(messageBody);
        byte[] ids = new byte[count];
        // Casting the int counter back to ushort never truncates, because i stays below a ushort
        // count.
        for (int i = 0; i < count; i++)
            ids[i] = conmon_fenrovo_id_set_element_at_index(messageBody, (ushort)i);

        return ids;
    }

    /// <summary>
    /// A plain pointer cast from a browse channel's resource id.
    /// </summary>
    internal static db_browse_channel* bhy(IntPtr dapiResourceId)
    {
        // IntPtr.Zero becomes a null pointer, which callers must test before they dereference it.
        return (db_browse_channel*)dapiResourceId.ToPointer();
    }

    /// <summary>
    /// A plain pointer cast from a browse label's resource id.
    /// </summary>
    internal static db_browse_label* bia(IntPtr dapiResourceId)
    {
        return (db_browse_label*)dapiResourceId.ToPointer();
    }

    /// <summary>
    /// Turns a stored resource id back into the native client pointer, the reverse of new
    /// IntPtr(handle), which is the form ConMonClient.Instances is keyed by below.
    /// </summary>
    internal static conmon_client* ToClientHandle(IntPtr dapiResourceId)
    {
        return (conmon_client*)dapiResourceId.ToPointer();
    }

    /// <summary>
    /// Client callbacks share one dispatch pattern. The native client pointer, wrapped in an
    /// IntPtr, is the key into ConMonClient.Instances; a miss is traced as an error, and a thrown
    /// exception is traced and never rethrown.
    /// </summary>
    internal static void OnClientConnectionStateChanged(conmon_client* handle)
    {
        try
        {
            ConMonClient client = ConMonClient.Instances.Get(new IntPtr(handle));
            if (client != null)
                client.ProcessConnectionStateChanged();
            else
                ConMonClient.Trace.TraceEvent(TraceEventType.Error, 0, "Client_ConnectionStateChangedHandler: client is nullptr");
        }
        catch (Exception ex)
        {
            ConMonClient.Trace.TraceEvent(TraceEventType.Error, 0, "Client_ConnectionStateChangedHandler: failed with " + ex);
        }
    }

    internal static void OnClientNetworksChanged(conmon_client* handle)
    {
        try
        {
            ConMonClient client = ConMonClient.Instances.Get(new IntPtr(handle));
            if (client == null)
                ConMonClient.Trace.TraceEvent(TraceEventType.Error, 0, "Client_NetworksChangedHandler: client is nullptr");
        }
        catch (Exception ex)
        {
            ConMonClient.Trace.TraceEvent(TraceEventType.Error, 0, "Client_NetworksChangedHandler: failed with " + ex);
        }
    }

    internal static void OnClientDanteNameChanged(conmon_client* handle)
    {
        try
        {
            ConMonClient client = ConMonClient.Instances.Get(new IntPtr(handle));
            if (client == null)
                ConMonClient.Trace.TraceEvent(TraceEventType.Error, 0, "Client_DanteDeviceNameChangedHandler: client is nullptr");
        }
        catch (Exception ex)
        {
            ConMonClient.Trace.TraceEvent(TraceEventType.Error, 0, "Client_DanteDeviceNameChangedHandler: failed with " + ex);
        }
    }

    internal static void OnClientDnsDomainChanged(conmon_client* handle)
    {
        try
        {
            ConMonClient client = ConMonClient.Instances.Get(new IntPtr(handle));
            if (client == null)
                ConMonClient.Trace.TraceEvent(TraceEventType.Error, 0, "Client_DnsDomainNameChangedHandler: client is nullptr");
        }
        catch (Exception ex)
        {
            ConMonClient.Trace.TraceEvent(TraceEventType.Error, 0, "Client_DnsDomainNameChangedHandler: failed with " + ex);
        }
    }

    /// <summary>
    /// The event carries its client, so the key comes from conmon_client_event_get_client. A null
    /// client pointer becomes IntPtr.Zero and finds a wrapper only if one was registered under
    /// zero.
    /// </summary>
    internal static void OnClientEvent(conmon_client_event* clientEvent)
    {
        try
        {
            ConMonClient client = ConMonClient.Instances.Get(new IntPtr(conmon_client_event_get_client(clientEvent)));
            if (client != null)
                client.ProcessEvent(clientEvent);
            else
                ConMonClient.Trace.TraceEvent(TraceEventType.Error, 0, "Client_EventHandler: client is nullptr");
        }
        catch (Exception ex)
        {
            ConMonClient.Trace.TraceEvent(TraceEventType.Error, 0, "Client_EventHandler: failed with " + ex);
        }
    }

    /// <summary>
    /// numChanges counts the entries in changes; both are passed on as received.
    /// </summary>
    internal static void OnClientSubscriptionsChanged(conmon_client* handle, uint numChanges, conmon_client_subscription** changes)
    {
        try
        {
            ConMonClient client = ConMonClient.Instances.Get(new IntPtr(handle));
            if (client != null)
                client.ProcessSubscriptionsChanged(numChanges, changes);
            else
                ConMonClient.Trace.TraceEvent(TraceEventType.Error, 0, "Client_SubscriptionsChangedHandler: client is nullptr");
        }
        catch (Exception ex)
        {
            ConMonClient.Trace.TraceEvent(TraceEventType.Error, 0, "Client_SubscriptionsChangedHandler: failed with " + ex);
        }
    }

    /// <summary>
    /// requestId and error are passed to the client as received.
    /// </summary>
    internal static void OnClientRequestResponse(conmon_client* handle, void* requestId, uint error)
    {
        try
        {
            ConMonClient client = ConMonClient.Instances.Get(new IntPtr(handle));
            if (client != null)
                client.ProcessRequestResponse(requestId, error);
            else
                ConMonClient.Trace.TraceEvent(TraceEventType.Error, 0, "Client_RequestResponseHandler: client is nullptr");
        }
        catch (Exception ex)
        {
            ConMonClient.Trace.TraceEvent(TraceEventType.Error, 0, "Client_RequestResponseHandler: failed with " + ex);
        }
    }

    /// <summary>
    /// Head and body are passed on as native pointers, which the conmon_message_head_ and
    /// conmon_fenrovo_ accessors above read.
    /// </summary>
    internal static void OnClientControlMessage(conmon_client* handle, conmon_message_head* head, conmon_message_body_t* body)
    {
        try
        {
            ConMonClient client = ConMonClient.Instances.Get(new IntPtr(handle));
            if (client != null)
                client.ProcessControlMessage(head, body);
            else
                ConMonClient.Trace.TraceEvent(TraceEventType.Error, 0, "Client_ControlMessageHandler: client is nullptr");
        }
        catch (Exception ex)
        {
            ConMonClient.Trace.TraceEvent(TraceEventType.Error, 0, "Client_ControlMessageHandler: failed with " + ex);
        }
    }

    /// <summary>
    /// Also passes channelType and channelDirection, the same ushort pair that
    /// conmon_client_register_monitoring_messages takes.
    /// </summary>
    internal static void OnClientMonitoringMessage(conmon_client* handle, ushort channelType, ushort channelDirection, conmon_message_head* head, conmon_message_body_t* body)
    {
        try
        {
            ConMonClient client = ConMonClient.Instances.Get(new IntPtr(handle));
            if (client != null)
                client.ProcessMonitoringMessage(channelType, channelDirection, head, body);
            else
                ConMonClient.Trace.TraceEvent(TraceEventType.Error, 0, "Client_MonitoringMessageHandler: client is nullptr");
        }
        catch (Exception ex)
        {
            ConMonClient.Trace.TraceEvent(TraceEventType.Error, 0, "Client_MonitoringMessageHandler: failed with " + ex);
        }
    }

    /// <summary>
    /// Manager client callbacks are keyed by the cmm_client pointer in ManagerClient.Instances,
    /// with the same trace-on-miss and catch-all pattern.
    /// </summary>
    internal static void OnManagerClientEvent(cmm_client* handle, cmm_client_event_info_t* eventInfo)
    {
        try
        {
            ManagerClient managerClient = ManagerClient.Instances.Get(new IntPtr(handle));
            if (managerClient != null)
                managerClient.ProcessEventCallback(eventInfo);
            else
                ManagerClient.Trace.TraceEvent(TraceEventType.Error, 0, "ManagerClient_EventCallback: managerClient is nullptr");
        }
        catch (Exception ex)
        {
            ManagerClient.Trace.TraceEvent(TraceEventType.Error, 0, "ManagerClient_EventCallback: failed with " + ex);
        }
    }

    /// <summary>
    /// Maps the three listed connection states to fixed text and any other value to "?", so an
    /// unlisted state shows as "?" rather than throwing.
    /// </summary>
    internal static string ConnectionStateToString(cmm_connection_state_t connectionState)
    {
        switch (connectionState)
        {
            case cmm_connection_state_t.CMM_CONNECTION_STATE_INITIALISED:
                return "INITIALISED";
            case cmm_connection_state_t.CMM_CONNECTION_STATE_CONNECTING:
                return "CONNECTING";
            case cmm_connection_state_t.CMM_CONNECTION_STATE_CONNECTED:
                return "CONNECTED";
        }
        return "?";
    }

    /// <summary>
    /// Returns the negation of IThrottles.ShouldThrottle, so true means the work may proceed now;
    /// MarshalAs(U1) sets a one-byte bool for any marshalled return.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ShouldNotThrottle(SolteRen.IThrottles throttler)
    {
        // A null throttler throws NullReferenceException here.
        return !throttler.ShouldThrottle();
    }

    #endregion

    #region Domains

    /// <summary>
    /// A domain event reaches its handler in two steps: the change record gives the native handler,
    /// and that pointer is the key into DomainHandler.Instances. A null native handler is traced,
    /// and the method returns before any lookup.
    /// </summary>
    internal static void OnDomainHandlerEvent(ddh_changes* ddhChanges)
    {
        try
        {
            dante_domain_handler* danteDomainHandler = ddh_changes_get_domain_handler(ddhChanges);
            if (danteDomainHandler == null)
            {
                DomainHandler.Trace.TraceEvent(TraceEventType.Error, 0, "DomainHandler_EventCallback: danteDomainHandler is NULL");
                return;
            }

            DomainHandler domainHandler = DomainHandler.Instances.Get(new IntPtr(danteDomainHandler));
            if (domainHandler == null)
            {
                DomainHandler.Trace.TraceEvent(TraceEventType.Error, 0, "DomainHandler_EventCallback: domainHandler is nullptr");
                return;
            }

            // Reached only when both steps found something; exceptions from here on are caught
            // below like the rest.
            domainHandler.ProcessEventCallback(ddhChanges);
        }
        catch (Exception ex)
        {
            DomainHandler.Trace.TraceEvent(TraceEventType.Error, 0, "DomainHandler_EventCallback: failed with " + ex);
        }
    }

    #endregion

    #region Routing

    /// <summary>
    /// Formats a sorted list of indices as ranges, e.g. "1-4,6,8,9".
    /// </summary>
    internal static string FormatIndexRanges(uint[] indices)
    {
        // Empty input returns string.Empty, and a null array throws at indices.Length.
        string result = string.Empty;
        if (indices.Length > 0)
        {
            // rangeStart holds the array position where the current run began, not its value;
            // startNewRange is true whenever the next index starts a run.
            int rangeStart = 0;
            bool startNewRange = true;
            for (int i = 0; i < indices.Length; i++)
            {
                uint index = indices[i];
                // Writes the first index of each run, with a comma before it unless nothing has
                // been written yet.
                if (startNewRange)
                {
                    result = result != string.Empty
                        ? string.Concat(result, ",", index.ToString())
                        : string.Concat(result, index.ToString());
                    rangeStart = i;
                    startNewRange = false;
                }

                // A run ends at the last element or where the next index is not one more than this
                // one, so duplicates and descending steps also end runs: [3, 3] gives "3,3" and
                // [5, 2] gives "5,2". In the default unchecked context, 4294967295 + 1 wraps to 0,
                // so [4294967295, 0] counts as a run of two.
                if (i + 1 == indices.Length || indices[i + 1] != indices[i] + 1u)
                {
                    // span counts steps from the run's first element. A span of 0 means a single
                    // index, already written; 1 means two, written as "a,b"; anything larger is
                    // written "a-b". Tracing [1,2,3,4,6,8,9]: the run 1 to 4 has span 3 and adds
                    // "-4", 6 stands alone, and the run 8,9 has span 1 and adds ",9".
                    int span = i - rangeStart;
                    if (span == 1)
                        result = string.Concat(result, ",", index.ToString());
                    else if (span != 0)
                        result = string.Concat(result, "-", index.ToString());

                    startNewRange = true;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Turns a routing resource id back into the native dr_device pointer; like ToClientHandle, it
    /// only casts.
    /// </summary>
    internal static dr_device* ToDeviceHandle(IntPtr dapiResourceId)
    {
        return (dr_device*)dapiResourceId.ToPointer();
    }

    /// <summary>
    /// Routing device callbacks are keyed by the dr_device pointer in RoutingDevice.Instances, and
    /// changeFlags goes to the device unchanged. The exception is passed as a format argument,
    /// which gives the same text as the concatenation used elsewhere.
    /// </summary>
    internal static void OnRoutingDeviceChanged(dr_device* handle, uint changeFlags)
    {
        try
        {
            RoutingDevice device = RoutingDevice.Instances.Get(new IntPtr(handle));
            if (device != null)
                device.HandleChanged(changeFlags);
            else
                RoutingDevice.Trace.TraceEvent(TraceEventType.Error, 0, "RoutingDevice_ChangedHandler: device is nullptr");
        }
        catch (Exception ex)
        {
            RoutingDevice.Trace.TraceEvent(TraceEventType.Error, 0, "RoutingDevice_ChangedHandler: failed with {0}", ex);
        }
    }

    /// <summary>
    /// requestId and result go to the device as received, under the same trace-on-miss and
    /// catch-all pattern.
    /// </summary>
    internal static void OnRoutingDeviceRequestResponse(dr_device* handle, void* requestId, uint result)
    {
        try
        {
            RoutingDevice device = RoutingDevice.Instances.Get(new IntPtr(handle));
            if (device != null)
                device.HandleRequestResponse(requestId, result);
            else
                RoutingDevice.Trace.TraceEvent(TraceEventType.Error, 0, "RoutingDevice_RequestResponseHandler: device is nullptr");
        }
        catch (Exception ex)
        {
            RoutingDevice.Trace.TraceEvent(TraceEventType.Error, 0, "RoutingDevice_RequestResponseHandler: failed with {0}", ex);
        }
    }

    /// <summary>
    /// Sends a set-performance response to the device's RxProperties. Unlike the handlers above,
    /// this one and the two after it trace nothing and catch nothing: a device missing from the
    /// registry simply ends the call, and an exception from the property handler leaves this
    /// method.
    /// </summary>
    internal static void OnSetPerformanceResponse(dr_device* deviceHandle, void* requestId, uint result)
    {
        RoutingDevice device = RoutingDevice.Instances.Get(new IntPtr(deviceHandle));
        if (device != null)
            device.RxProperties.HandleSetPerformanceResponse(requestId, result);
    }

    /// <summary>
    /// Network latency responses also go to RxProperties, found by the same lookup.
    /// </summary>
    internal static void OnSetNetworkLatencyResponse(dr_device* deviceHandle, void* requestId, uint result)
    {
        RoutingDevice device = RoutingDevice.Instances.Get(new IntPtr(deviceHandle));
        if (device != null)
            device.RxProperties.HandleSetNetworkLatencyResponse(requestId, result);
    }

    /// <summary>
    /// Multicast performance responses go to TxProperties, the transmit side.
    /// </summary>
    internal static void OnSetMulticastPerformanceResponse(dr_device* deviceHandle, void* requestId, uint result)
    {
        RoutingDevice device = RoutingDevice.Instances.Get(new IntPtr(deviceHandle));
        if (device != null)
            device.TxProperties.HandleSetMulticastPerformanceResponse(requestId, result);
    }

    /// <summary>
    /// Finds the routing device that hosts a receive channel from the handle the channel reports.
    /// When none is registered, it traces an error on the caller's TraceSource with the channel
    /// formatted in, and still returns null, so callers must test the result.
    /// </summary>
    internal static RoutingDevice GetHostDevice(RxChannel rxChannel, TraceSource traceSource)
    {
        RoutingDevice device = RoutingDevice.Instances.Get(rxChannel.GetHostDeviceHandle());
        if (device == null)
            traceSource.TraceEvent(TraceEventType.Error, 0, "SolteRen.Routing.GetHostDevice: got nullptr when trying to get host Device for {0}", rxChannel);

        return device;
    }

    #endregion
}
