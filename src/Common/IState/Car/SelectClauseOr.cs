/*
 * SelectClauseOr has only an empty public constructor and holds no data.
 */
namespace Intel.DAL.Common.IState.Car
{
    public class SelectClauseOr
    {
        public SelectClauseOr()
        {
        }
    }
}
