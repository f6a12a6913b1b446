using System;

namespace MeterDataServices
{
    /// <summary>
    /// The only purpose of this attribute will be to allow us to enumerate versions of applications installed
    /// ourside the system image and then allow packages to clean up old installs. 
    /// </summary>
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
