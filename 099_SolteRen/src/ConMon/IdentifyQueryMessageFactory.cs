/*
 * Declares an empty sealed factory whose only member is a public parameterless constructor.
 */
namespace SolteRen.ConMon {
public sealed class IdentifyQueryMessageFactory {
  public IdentifyQueryMessageFactory() {
  }

}

}
