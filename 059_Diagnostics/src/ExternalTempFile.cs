using System.Runtime.CompilerServices;

namespace Diagnostics
{
	/// <summary>
	/// Returns true when the given settings match the condition.
	/// </summary>
	internal delegate bool DatabaseContext(EditorSettings profile);
}
