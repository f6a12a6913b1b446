/*
 * Specialises AssignableControlAttribute for DeviceParameterId values and adds no members of its
 * own.
 */
using System;
using System.Windows;

using PRIRORA.SB_32_24;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_32_24.ViewModels
{
    internal class ViewResolverMemoryResolver
       : AssignableControlAttribute
    {
       /// <summary>
       /// Only this id type is accepted here; the base gets it as Object, plus a null third
       /// argument.
       /// </summary>
       public ViewResolverMemoryResolver(string previousKeywords, DeviceParameterId urlInstance)
         : base(previousKeywords, (Object)urlInstance, null)
      {
      }
    }
}
