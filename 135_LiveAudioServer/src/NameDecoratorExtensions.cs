/*
 * Edits a display name according to flags: dots become spaces, "(Compensated)" shortens to
 * "(Comp)", and a trailing " M" is cut off.
 */
namespace LiveAudioServer
{
  public static class NameDecoratorExtensions
  {
    public static string Decorate(this string name, NameDecorator decorators)
    {
      if (HasDecorator(decorators, NameDecorator.RemoveDots))
      {
        name = name.Replace('.', ' ');
      }
      if (HasDecorator(decorators, NameDecorator.Compact))
      {
        name = name.Replace("(Compensated)", "(Comp)");
      }
      if (HasDecorator(decorators, NameDecorator.RemoveMadiMultiplier) && name.EndsWith(" M"))
      {
        // Removes only the last two characters, so "Stage 1 M" becomes "Stage 1".
        name = name.Remove(name.Length - 2, 2);
      }
      return name;
    }

    public static bool HasDecorator(this NameDecorator decorators, NameDecorator decorator)
    {
      // True only when every bit of decorator is set in decorators.
      return (decorators & decorator) == decorator;
    }
  }
}
