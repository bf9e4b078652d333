/*
 * Empty argument types; AccessEventArgs is an EventArgs that carries no data.
 */
using System;

namespace Intel.DAL.Common.IState
{
    public class CloneVertexArgs
    {
    }

    public class GrowTreeWithSnlArgs
    {
    }

    public class AccessEventParameters
    {
    }

    public class AccessEventArgs : EventArgs
    {
    }
}
