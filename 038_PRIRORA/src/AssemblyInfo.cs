using System.Runtime.InteropServices;
using PRIRORA.DanteZenbeniaVendor.Device;

[assembly: ComVisible(false)]
[assembly: PRIRORA.DanteZenbeniaVendor.Device.AssemblyInfo("f82b049f-a297-444c-826b-41ac797166cf")]
