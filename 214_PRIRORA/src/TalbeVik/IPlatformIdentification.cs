/*
 * Reports the platform generically typed, as a Type, or by name.
 */
namespace PRIRORA.TalbeVik
{
        using System;
        

        internal interface IPlatformIdentification
        {
                T GetPlatform<T>();

                Type GetPlatformType();

                string GetPlatformName();
        }
}
