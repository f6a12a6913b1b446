using System.Runtime.InteropServices;
using DanteZenbeniaVendor.Device;

[assembly: ComVisible(false)]
[assembly: DanteZenbeniaVendor.Device.AssemblyInfo("f82b049f-a297-444c-826b-41ac797166cf")]
