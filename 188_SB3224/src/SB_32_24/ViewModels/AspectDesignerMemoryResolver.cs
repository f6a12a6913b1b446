/*
 * A sealed specialisation of AssignableControlAttribute for CompensatedAnalogueInputParameterId
 * values, with no members of its own.
 */
using System;
using System.Windows;

using PRIRORA.SB_32_24;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_32_24.ViewModels
{
    internal sealed class AspectDesignerMemoryResolver
       : AssignableControlAttribute
    {
       /// <summary>
       /// Only this id type is accepted here; the base gets it as Object, plus a null third
       /// argument.
       /// </summary>
       public AspectDesignerMemoryResolver(string previousKeywords, CompensatedAnalogueInputParameterId urlInstance)
         : base(previousKeywords, (Object)urlInstance, null)
      {
      }
    }
}
