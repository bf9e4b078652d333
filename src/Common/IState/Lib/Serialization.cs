/*
 * Saves and loads an object graph through a BinaryFormatter, with a surrogate for [Serializable]
 * MarshalByRefObject types. Every public entry point first checks the format name and then hands
 * the stream to BinarySerialization. The file variants open or create the file and dispose it
 * around that call. For a handled type, the surrogate walks the fields declared from the runtime
 * type up to MarshalByRefObject. It writes each field under a key made from the declaring class
 * and field name, and on load it sets the fields back by the same walk and keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

#pragma warning disable SYSLIB0011, SYSLIB0050 // BinaryFormatter and formatter-based serialization are this library's save format.

namespace Intel.DAL.Common.IState.Lib
{
    /// <summary>
    /// Saves and loads navigators and containers. The one format is "binary" (compared without
    /// regard to case): the BinaryFormatter graph of the object, see BinarySerialization.
    /// </summary>
    public static class SerializationUtils
    {
        /// <summary>
        /// The only accepted format name. CheckFormat compares it ignoring case, and
        /// GetDeserializationFormats reports it.
        /// </summary>
        private const string BINARY = "binary";

        /// <summary>
        /// Returns a new array on each call, so a caller that changes it affects no other caller.
        /// </summary>
        public static string[] GetDeserializationFormats()
        {
            return new[] { BINARY };
        }

        public static void SerializeContainer(Stream stream, string format, IStateContainer container)
        {
            // The format is checked before the stream is touched, so an unsupported name throws
            // NotSupportedException with nothing written.
            CheckFormat(format);
            BinarySerialization.SerializeLocalMbr(stream, container);
        }

        public static IStateContainer DeserializeContainer(Stream stream, string format)
        {
            CheckFormat(format);
            // The cast throws InvalidCastException when the stream's root object is not an
            // IStateContainer.
            return (IStateContainer)BinarySerialization.DeserializeMbr(stream);
        }

        public static void SerializatNavigator(Stream stream, string format, IStateNav nav)
        {
            CheckFormat(format);
            BinarySerialization.SerializeLocalMbr(stream, nav);
        }

        public static IStateNav DeserializeNavigator(Stream stream, string format)
        {
            CheckFormat(format);
            return (IStateNav)BinarySerialization.DeserializeMbr(stream);
        }

        public static void SerializatNavigatorToFile(string path, string format, IStateNav nav)
        {
            CheckFormat(format);
            // File.Create truncates an existing file. The using block closes it even when
            // Serialize throws, which may leave a partial file.
            using (FileStream stream = File.Create(path))
            {
                BinarySerialization.SerializeLocalMbr(stream, nav);
            }
        }

        public static IStateNav DeserializeNavigatorFromFile(string path, string format)
        {
            CheckFormat(format);
            // The object is returned from inside the using block, so the file is closed only after
            // deserialization has finished.
            using (FileStream stream = File.OpenRead(path))
            {
                return (IStateNav)BinarySerialization.DeserializeMbr(stream);
            }
        }

        private static void CheckFormat(string format)
        {
            // A null format is not equal to the constant, so it throws like any other unknown
            // name; "Binary" or "BINARY" passes.
            if (!string.Equals(format, BINARY, StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException("Serialization format '" + format + "' is not supported; the formats are: " + BINARY + ".");
            }
        }
    }

    /// <summary>
    /// BinaryFormatter over an object graph that may hold [Serializable] MarshalByRefObjects (navigators,
    /// iterators): .NET does not mark MarshalByRefObject [Serializable], so a surrogate writes and restores
    /// their fields. Only load streams you trust: BinaryFormatter can build any type a stream names.
    /// </summary>
    public static class BinarySerialization
    {
        public static void SerializeLocalMbr(Stream stream, object graph)
        {
            CreateFormatter().Serialize(stream, graph);
        }

        public static object DeserializeMbr(Stream stream)
        {
            return CreateFormatter().Deserialize(stream);
        }

        private static BinaryFormatter CreateFormatter()
        {
            // Sets the process-wide AppContext switch that the runtime checks before permitting
            // BinaryFormatter. It is set on every call, before any formatter is built.
            AppContext.SetSwitch("System.Runtime.Serialization.EnableUnsafeBinaryFormatterSerialization", true);
            // A new formatter and surrogate are built for each call, so no formatter state carries
            // over between calls.
            return new BinaryFormatter { SurrogateSelector = new MbrSurrogate() };
        }

        /// <summary>
        /// Serializes a [Serializable] type derived from MarshalByRefObject field by field: every instance
        /// field that each class down from MarshalByRefObject declares, except [NonSerialized] ones.
        /// </summary>
        private sealed class MbrSurrogate : ISurrogateSelector, ISerializationSurrogate
        {
            public void ChainSelector(ISurrogateSelector selector)
            {
                // Chaining is refused, so this selector is the only one the formatter consults.
                throw new NotSupportedException();
            }

            public ISurrogateSelector GetNextSelector()
            {
                return null;
            }

            public ISerializationSurrogate GetSurrogate(Type type, StreamingContext context, out ISurrogateSelector selector)
            {
                // Reads the Serializable flag from the type's attributes. A MarshalByRefObject
                // subclass without [Serializable], or any other type, gets null and the
                // formatter's default handling.
                bool handled = (type.Attributes & TypeAttributes.Serializable) != 0 && typeof(MarshalByRefObject).IsAssignableFrom(type);
                // The same object serves as both selector and surrogate.
                selector = handled ? this : null;
                return handled ? this : null;
            }

            public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
            {
                foreach (FieldInfo field in Fields(obj.GetType()))
                {
                    // Records the declared field type along with the value.
                    info.AddValue(Key(field), field.GetValue(obj), field.FieldType);
                }
            }

            public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
            {
                foreach (FieldInfo field in Fields(obj.GetType()))
                {
                    // Keys must match those written at save time, so renaming a field or its
                    // declaring class makes GetValue fail on older streams.
                    field.SetValue(obj, info.GetValue(Key(field), field.FieldType));
                }
                return obj;
            }

            private static IEnumerable<FieldInfo> Fields(Type type)
            {
                // Climbs base types from the runtime type and stops at MarshalByRefObject, so that
                // class's own fields are never written or read.
                for (; type != typeof(MarshalByRefObject); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        // IsNotSerialized is true for fields marked [NonSerialized]; those are
                        // skipped both on save and on load.
                        if (!field.IsNotSerialized)
                        {
                            yield return field;
                        }
                    }
                }
            }

            // Qualified by the declaring class, so that a field hiding a base class field keeps its own value.
            private static string Key(FieldInfo field)
            {
                // For example, a field count declared in a class A.B yields the key "A.B.count".
                return field.DeclaringType.FullName + "." + field.Name;
            }
        }
    }
}
