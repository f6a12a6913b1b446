/*
 * Declares an attribute whose constructor ignores its string, and applies it to the assembly.
 */
using System;

[assembly: MelleNor.Controls.Live.AssemblyInfo("MelleNor.Controls.Live")]
namespace MelleNor.Controls.Live
{
   class AssemblyInfoAttribute : Attribute
   {
       public AssemblyInfoAttribute(String str)
       {                
       }
   }
    
}
