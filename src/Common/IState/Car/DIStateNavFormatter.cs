/*
 * Delegate that turns an IStateNav navigator into an arbitrary formatted object.
 */
namespace Intel.DAL.Common.IState.Car
{
    public delegate object DIStateNavFormatter(IStateNav nav);
}
