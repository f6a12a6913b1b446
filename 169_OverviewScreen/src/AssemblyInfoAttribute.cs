/*
 * Sets assembly-wide resource language, COM visibility and theme attributes, and declares an
 * attribute class whose constructor takes a string and discards it.
 */
using System;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows;

#pragma warning disable 1507

[assembly: NeutralResourcesLanguage("en-CA")]
[assembly: ComVisible(false)]

[assembly: ThemeInfo(ResourceDictionaryLocation.SourceAssembly, ResourceDictionaryLocation.SourceAssembly)]

class AssemblyInfoAttribute : Attribute
{
    public AssemblyInfoAttribute(string str) { }
}
#pragma warning restore 1507
