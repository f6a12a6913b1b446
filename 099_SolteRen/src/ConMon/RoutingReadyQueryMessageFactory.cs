namespace SolteRen.ConMon {
/// <summary>
/// Has no members yet, so creating one does nothing.
/// </summary>
public sealed class RoutingReadyQueryMessageFactory {
  public RoutingReadyQueryMessageFactory() {
  }
}

}
