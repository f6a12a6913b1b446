/*
 * Enumerates two editor kinds, a file editor and a text editor.
 */
namespace PRIRORA.ProjectLib
{
	internal enum EditorKind
	{
		FileEditor,
		TextEditor,
	}
}
