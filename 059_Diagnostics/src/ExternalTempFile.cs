/*
 * Declares a predicate that takes an EditorSettings and returns bool.
 */
using System.Runtime.CompilerServices;

namespace PRIRORA.Diagnostics
{
	internal delegate bool DatabaseContext(EditorSettings profile);
}
