using System;
using System.Reflection;
using MelleNor.ViewModels.Live;

[assembly: AssemblyCompany(PRIRORA.AppConstants.COMPANY_NAME)]
[assembly: AssemblyCopyright(PRIRORA.AppConstants.COMPANY_NAME + ". All rights reserved.")]
[assembly: AssemblyVersion(PRIRORA.AppConstants.BUILD_VERSION + "." + PRIRORA.AppConstants.BUILD_NUMBER)]
[assembly: AssemblyFileVersion(PRIRORA.AppConstants.BUILD_VERSION + "." + PRIRORA.AppConstants.BUILD_NUMBER)]
[assembly: AssemblyInfoAttribute(PRIRORA.AppConstants.COMPANY_NAME + "." + PRIRORA.AppConstants.PRODUCT_NAME)]
[assembly: AssemblyDescriptionAttribute("Client ViewModel for MelleNor")]

#if DEBUG
[assembly: AssemblyConfigurationAttribute("Debug")]
#else
[assembly: AssemblyConfigurationAttribute("Release")]
#endif

[assembly: AssemblyTitleAttribute(PRIRORA.AppConstants.PRODUCT_NAME + "-XYR-Live")]
[assembly: AssemblyProductAttribute(PRIRORA.AppConstants.PRODUCT_NAME)]

namespace MelleNor.ViewModels.Live
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
