using System;

namespace Intel.DAL.Common.IState.Car
{
    /// <summary>
    /// Serialization also requires both field types to be serializable.
    /// </summary>
    [Serializable]
    internal class BindingEntry
    {
        internal AncestralShells Ancestry;
        internal BindDescriptor Binding;
    }
}
