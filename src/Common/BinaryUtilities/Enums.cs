namespace Intel.DAL.Common.BinaryUtilities
{
    /// <summary>How IndexListStandard reads its text.</summary>
    public enum EIndexListFactorySide
    {
        Standard
    }

    /// <summary>The operation DataStore.BitwiseOp applies.</summary>
    public enum EBitwiseOperation
    {
        AND
    }
}
