/*
 * Navigator subtype built from a NodeMarker, adding nothing of its own.
 */
namespace Intel.DAL.Common.IState.Car
{
  public class NavigatorNavListMovable : Navigator
  {
    internal NavigatorNavListMovable(NodeMarker marker) : base(marker)
    {
    }
  }
}
