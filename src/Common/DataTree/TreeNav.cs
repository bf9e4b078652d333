namespace Intel.DAL.Common.DataTree
{
    /// <summary>
    /// A cursor on a DataTree; the CAR factory names it only in members it does not offer.
    /// </summary>
    public class TreeNav
    {
    }
}
