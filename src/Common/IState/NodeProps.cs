/*
 * Holds a vertex's properties in protected fields that the constructor sets once and the getters
 * return. Tag queries treat a null tag dictionary as empty rather than throwing. Clone makes a
 * memberwise copy but gives the copy its own tag dictionary. The static GetSummary formats any
 * IStateNodeProps. NodeProps is the public concrete class and provides one shared all-null
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Intel.DAL.Common.BinaryUtilities;

namespace Intel.DAL.Common.IState
{
    /// <summary>
    /// The properties of a vertex: its bit indices, description, tags, value enums, custom id and permissions.
    /// A tag without a value has the value null.
    /// </summary>
    [Serializable]
    public class NodePropsBase : IStateNodeProps
    {
        protected IndexList bitIndices;
        protected string description;
        protected Dictionary<string, string> tags;
        protected IStateValEnums valEnums;
        protected int customId;
        protected EPerm perms;

        /// <summary>
        /// References are stored as given and not copied, so a caller that later changes the tags
        /// dictionary changes these properties too.
        /// </summary>
        protected NodePropsBase(IndexList bitIndices, string description, Dictionary<string, string> tags, IStateValEnums valEnums, int customId)
        {
            this.bitIndices = bitIndices;
            this.description = description;
            this.tags = tags;
            this.valEnums = valEnums;
            this.customId = customId;
        }

        public IndexList BitIndices { get { return bitIndices; } }
        public string Description { get { return description; } }
        public Dictionary<string, string> Tags { get { return tags; } }
        public IStateValEnums ValEnums { get { return valEnums; } }
        public int CustomId { get { return customId; } }
        public EPerm Perms { get { return perms; } }
        /// <summary>
        /// VirtualValueRef always returns null here, so IsVirtual is false for every instance of
        /// these classes.
        /// </summary>
        public bool IsVirtual { get { return VirtualValueRef != null; } }
        public string VirtualValueRef { get { return null; } }

        public bool HasTag(string tag)
        {
            // With no tag dictionary, every tag is reported absent.
            return tags != null && tags.ContainsKey(tag);
        }

        public bool TryGetTagValue(string tag, out string value)
        {
            // value is null on a false return. A tag stored without a value also gives null, but
            // the method returns true.
            value = null;
            return tags != null && tags.TryGetValue(tag, out value);
        }

        public ICollection<string> GetAllInnateTags()
        {
            // The keys are copied into a new list, so changing it does not touch the tags.
            return tags == null ? new List<string>() : new List<string>(tags.Keys);
        }

        public IEnumerable<KeyValuePair<string, string>> GetAllTagPairs()
        {
            // Returns the stored dictionary itself, not a copy, when there is one.
            return tags ?? new Dictionary<string, string>();
        }

        public NodePropsBase Clone()
        {
            // MemberwiseClone is shallow: the bit indices and value enums stay shared with the
            // original.
            NodePropsBase clone = (NodePropsBase)MemberwiseClone();
            // The tag dictionary is copied, so adding or removing tags on the clone leaves the
            // original unchanged.
            clone.tags = tags == null ? null : new Dictionary<string, string>(tags);
            return clone;
        }

        public string GetSummary()
        {
            return GetSummary(this);
        }

        /// <summary>
        /// A few lines: the description, the bit indices, the custom id in hex and the tags.
        /// </summary>
        public static string GetSummary(IStateNodeProps props)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Description: ").AppendLine(props.Description ?? "");
            sb.Append("Bits:        ").AppendLine(props.BitIndices == null ? "(none)" : props.BitIndices.ToString());
            // Eight hex digits: for example, 255 prints "0x000000FF", and -1 prints "0xFFFFFFFF".
            sb.Append("CustomId:    0x").AppendLine(props.CustomId.ToString("X8"));
            sb.Append("Tags:       ");
            foreach (KeyValuePair<string, string> tag in props.GetAllTagPairs())
            {
                // Each tag is preceded by a space. For example, tags {a: null, b: "1"} end the
                // line as " a b=1".
                sb.Append(' ').Append(tag.Key);
                if (tag.Value != null)
                {
                    sb.Append('=').Append(tag.Value);
                }
            }
            return sb.AppendLine().ToString();
        }
    }

    [Serializable]
    public class NodeProps : NodePropsBase
    {
        /// <summary>
        /// One instance is shared by every user, so its tag-dependent queries all see no tags.
        /// </summary>
        public static readonly NodeProps EMPTY_PROPERTIES = new NodeProps(null, null, null, null, 0);

        public NodeProps(IndexList bitIndices, string description, Dictionary<string, string> tags, IStateValEnums valEnums, int customId)
            : base(bitIndices, description, tags, valEnums, customId)
        {
        }
    }
}
