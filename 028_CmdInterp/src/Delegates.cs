/*
 * Declares two callback signatures: one receiving an ImageType, one parameterless.
 */
namespace PRIRORA.CmdInterp
{
	public delegate void ReferenceEventArgs(ImageType args);
	public delegate void ViewScope();
}
