/*
 * Declares an empty sealed factory class with only a parameterless constructor.
 */
namespace SolteRen.ConMon {
using SolteRen.ConMon;

public sealed class SampleRateControlMessageFactory {
  public SampleRateControlMessageFactory() {
  }
}

}
