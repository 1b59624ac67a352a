/*
 * Writes a hardware memento into an "HWObject" node and reads one back into a hardware object made
 * by the topology builder. SerializeHWObject puts the name, device name, position, properties and
 * inventory under a new child, then removes characters that XML cannot hold from that whole
 * subtree. DeserializeHWObject reads the children by index: position at 0, properties at 1 and
 * inventory at 2. Any change to the number or order of children that the write side creates must
 * be matched there. Inventory values go through the private SerializeValue and DeserializeValue
 * pair, which stores each value's runtime type so the value can be rebuilt with that type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using torneTec.HostCoreServer.HWSystem.DataStorage;
using torneTec.HostCoreServer.HWSystem.Frame;
using torneTec.HostCoreServer.HWSystem.Frame.Builder;
using torneTec.HostCoreServer.HWSystem.Serialization.Migrate;

namespace torneTec.HostCoreServer.HWSystem.Serialization;
/// <summary>
/// Serializes and deserializes the hardware objects of the topology.
/// </summary>
    public class TopologySerializer
    {
        #region Members

        /// <summary>
        /// Node and attribute names shared by the write and read sides. Renaming one of them breaks
        /// reading of nodes that were already saved.
        /// </summary>
        private const string HWObject = "HWObject";
        private const string Name = "Name";
        private const string DeviceName = "DeviceName";
        private const string Properties = "Properties";
        private const string Inventory = "Inventory";
        private const string TypeName = "Type";
        private const string Value = "Value";

        // A character that an XML document cannot hold, or half of a surrogate pair that stands alone.
        private static readonly Regex InvalidCharacters =
            new Regex(@"[^\x09\x0A\x0D\x20-\uFFFD]|[\uD800-\uDBFF](?![\uDC00-\uDFFF])|(?<![\uD800-\uDBFF])[\uDC00-\uDFFF]");

        #endregion

        #region Public Methods

        /// <summary>
        /// Adds one HWObject child under node and fills it from the memento. The node passed in is
        /// not changed apart from gaining that child.
        /// </summary>
        public void SerializeHWObject(IHWMemento memento, ICoreSerializeNode node)
        {
            var hwObject = node.Nodes.Create(HWObject);
            hwObject.Attributes.Create(Name).Value = memento.Name;
            hwObject.Attributes.Create(DeviceName).Value = memento.DeviceName;
            ConfigurationSerializer.SerializeModulePosition(hwObject, memento.ModulePosition);

            var properties = hwObject.Nodes.Create(Properties);
            properties.Attributes.Create(Name).Value = memento.Properties.Name;
            // The cast to ICoreSerialize throws InvalidCastException if the data node's
            // ConsistentNode does not implement it. Properties that are not IDataModelNode keep
            // only their Name attribute.
            if (memento.Properties is IDataModelNode dm)
            {
                ((ICoreSerialize)dm.ConsistentNode).Write(properties);
            }

            var inventory = hwObject.Nodes.Create(Inventory);
            // The memento enumerates its inventory as key/value pairs. Each key becomes the name
            // of a child node, so keys must also be valid node names.
            foreach (var item in memento)
            {
                SerializeValue(inventory.Nodes.Create(item.Key), item.Value);
            }

            // Runs last so that it also cleans values written by the properties' Write and by the
            // inventory.
            StripInvalidCharacters(hwObject);
        }

        /// <summary>
        /// Builds the inventory first, from the third child. Dictionary.Add throws if two inventory
        /// children share a name.
        /// </summary>
        public IHardwareObject DeserializeHWObject(ICoreSerializeNode node)
        {
            var inventory = new Dictionary<string, object>();
            foreach (var item in node.Nodes[2].Nodes)
            {
                inventory.Add(item.Name, DeserializeValue(item));
            }

            var memento = new HWMemento(
                node.Attributes[Name].Value,
                node.Attributes[DeviceName].Value,
                ConfigurationSerializer.CreateModulePosition(node.Nodes[0]),
                MigrationProvider.DeserializeProperties(node.Nodes[1]),
                inventory);

            // The builder is found again on every call by the interface's full name.
            var builder = AssemblyLoader.CreateObject<ITopologyBuilder>(typeof(ITopologyBuilder).FullName);
            return builder.CreateHardwareObject(memento);
        }

        /// <summary>
        /// Walks attributes and elements before the children, depth first. Null values are left
        /// alone.
        /// </summary>
        public static void StripInvalidCharacters(ICoreSerializeNode node)
        {
            foreach (var item in node.Attributes.Concat(node.Elements))
            {
                if (item.Value != null)
                {
                    item.Value = InvalidCharacters.Replace(item.Value, string.Empty);
                }
            }

            foreach (var child in node.Nodes)
            {
                StripInvalidCharacters(child);
            }
        }

        /// <summary>
        /// Linear search that returns the first child with that name, or -1 when none matches. With
        /// duplicate names, the later ones are never found.
        /// </summary>
        public static int GetIndex(ICoreSerializeNode node, string name)
        {
            for (var child = 0; child < node.Nodes.Count; child++)
            {
                if (node.Nodes[child].Name == name)
                {
                    return child;
                }
            }

            return -1;
        }

        #endregion

        #region Private Methods

        // An inventory value keeps its type; an array holds one node per item, null has no type.
        private static void SerializeValue(ICoreSerializeNode node, object value)
        {
            // A null value writes no Type attribute, and DeserializeValue reads a missing Type as
            // null. Example: a null item inside an array becomes an empty "Value" child.
            if (value == null)
            {
                return;
            }

            // Example: 4 gives "System.Int32", and a uint[][] gives "System.UInt32[][]". Each item
            // of the uint[][] becomes a "Value" child with its own type: { 1, 2 } has two
            // children, an empty array has none, and null has no Type attribute.
            node.Attributes.Create(TypeName).Value = value.GetType().FullName;
            if (value is Array array)
            {
                foreach (var item in array)
                {
                    SerializeValue(node.Nodes.Create(Value), item);
                }
            }
            else
            {
                // Invariant culture keeps the text the same whatever the machine's locale, so that
                // ChangeType on the read side parses it back.
                node.Attributes.Create(Value).Value = Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        private static object DeserializeValue(ICoreSerializeNode node)
        {
            // IsAvailable returns a count, so 0 means the attribute is missing.
            if (node.Attributes.IsAvailable(TypeName) == 0)
            {
                return null;
            }

            // A full name without an assembly, such as "System.UInt32[]", resolves to a
            // core-library type here.
            var type = Type.GetType(node.Attributes[TypeName].Value);
            if (!type.IsArray)
            {
                // Converts the stored text back to the saved type. Example: "4" with System.Int32
                // gives a boxed int 4.
                return Convert.ChangeType(node.Attributes[Value].Value, type, CultureInfo.InvariantCulture);
            }

            // The array gets one slot per child node. Each slot is filled recursively, so nested
            // arrays and null items come back in place.
            var array = Array.CreateInstance(type.GetElementType(), node.Nodes.Count);
            for (var index = 0; index < array.Length; index++)
            {
                array.SetValue(DeserializeValue(node.Nodes[index]), index);
            }

            return array;
        }

        #endregion
    }
