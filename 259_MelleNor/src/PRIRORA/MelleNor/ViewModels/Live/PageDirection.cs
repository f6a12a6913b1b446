/*
 * Eight page directions: four straight and four diagonal.
 */
namespace PRIRORA.MelleNor.ViewModels.Live
{
	public enum PageDirection
	{
		Up,
		Down,
		Left,
		Right,
		UpLeft,
		UpRight,
		DownLeft,
		DownRight
	}
}
