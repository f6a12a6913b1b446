using System;
using System.Runtime.InteropServices;

[assembly: Guid("9a0e5f81-e35f-4cb3-b093-92636d1f9e40")]
[assembly: Routing.ViewModels.AssemblyInfo("ySa4D5Sfy0isiC/76dBIeA==")]
