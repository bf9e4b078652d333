using System.Collections.Generic;
using Intel.DAL.Common.BinaryUtilities;

namespace Intel.DAL.Common.IState.Snl
{
    /// <summary>
    /// One token of a parsed predicate.
    /// </summary>
    public interface ISnlToken
    {
    }

    /// <summary>
    /// One step of a path or a search: a name pattern and an instance pattern.
    /// </summary>
    public interface ISnlNodeInfo
    {
        string NamePattern { get; }
        string InstancePattern { get; }
    }

    public interface ISnlDownOptions
    {
    }

    public interface ISnlUpOptions
    {
    }

    /// <summary>
    /// What an expression evaluates to: the nodes it names and the value that the first one reads.
    /// </summary>
    public interface ISnlResult
    {
        List<IStateNav> Nodes { get; }
        DataStore Value { get; }
    }

    /// <summary>
    /// How a name pattern's bare text matches a name.
    /// </summary>
    public enum EStrMatch
    {
        Exact,
        StartsWith,
        EndsWith,
        Contains,
        Any
    }

    /// <summary>
    /// A name pattern (`name`, `reg*`, `*_en`, `*ctl*`, `*`) and an instance pattern (a number, `*` or empty).
    /// </summary>
    public class SnlNodeInfo : ISnlNodeInfo
    {
        public SnlNodeInfo(string namePattern, string instancePattern = "")
        {
            NamePattern = namePattern;
            InstancePattern = instancePattern;
        }

        public string NamePattern { get; }
        public string InstancePattern { get; }
    }

    public class SnlResult : ISnlResult
    {
        public SnlResult(List<IStateNav> nodes, DataStore value)
        {
            Nodes = nodes;
            Value = value;
        }

        public List<IStateNav> Nodes { get; }
        public DataStore Value { get; }
    }
}
