/*
 * Converts an older serialized HWSystem tree into a "Component" node of type "HardwareTopology",
 * registered through its attribute under the id "HWSystem". MigrateItem builds the target
 * skeleton, then Read and ReadModuleBlocks walk every module element of the source. Each module's
 * inventory data and properties go to the shared Topology node through TopologySerializer. Its
 * configuration, channels and ports go into a new ModuleBlock, and its Position goes to the shared
 * Selected node when the module had a selection. Channels and ports are rebuilt with identifying
 * attributes before the channel selection step strips their first child.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using torneTec.HostCoreServer.HWSystem.DataStorage;
using torneTec.HostCoreServer.HWSystem.Frame;


namespace torneTec.HostCoreServer.HWSystem.Serialization.Migrate
{
    [MigrationProviderAttribute("HWSystem", 1, 2)]
    public class MigrationProvider : MigrationProviderBase<ICoreSerializeNode>
    {
        private const string TopologyName = "HWTopology";
        private const string GenericFlags = "GenericFlags";
        private const string DeviceType =  "DeviceType";
        internal const string Parent = "Parent";
        internal const string Position = "Position";
        private const string Name = "Name";
        private const string Properties = "Properties";
        private const string SlotChanNo = "SlotChanNo";
        private const string DigInMask = "DigInMask";
        private const string DigOutMask = "DigOutMask";
        private const string IoChnlMap = "IoChnlMap";
        private const string AnalogChannelMap = "AnalogChannelMap";
        private const string DigitalChannelMap = "DigitalChannelMap";
        private const string AnalogRouting = "AnalogRouting";
        private const string DigitalRouting = "DigitalRouting";
        private const string Slot = "Slot";
        private const string DiagInfoMask = "DiagInfoMask";
        /// <summary>
        /// Type id written into every module position, HWMemento and Position node this provider
        /// creates.
        /// </summary>
        private const string DeviceName = "RapidPro";

        public MigrationProvider(Migrator<ICoreSerializeNode> migrator)
            : base(migrator)
        {
        }

        /// <summary>
        /// Returns a new tree and never returns the input node; only the input's module nodes, and
        /// their channel and port children, are moved into the result.
        /// </summary>
        public override ICoreSerializeNode MigrateItem(ICoreSerializeNode item)
        {
            var newItem = new CoreSerializeNodeClass("Component");
            newItem.Attributes.Create("type").Value = "HardwareTopology";

            var application = newItem.Nodes.Create("Application");
            var topology = application.Nodes.Create("Topology");

            var moduleBlocks = newItem.Nodes.Create("ModuleBlocks");
            var selected = application.Nodes.Create("Selected");
            // Topology, moduleBlocks and selected are shared by all modules, so each module
            // appends to them in source order.
            Read(item, topology, moduleBlocks, selected);

            return newItem;
        }

        private void Read(
            ICoreSerializeNode pVal, 
            ICoreSerializeNode topology, 
            ICoreSerializeNode moduleBlocks,
            ICoreSerializeNode selected)
        {
            // The source's module list sits two levels down: first child of the root, then that
            // node's first child.
            ReadModuleBlocks(pVal.Nodes.Item(0), topology, moduleBlocks, selected);
        }

        private void ReadModuleBlocks(
            ICoreSerializeNode pVal, 
            ICoreSerializeNode topology, 
            ICoreSerializeNode moduleBlocks,
            ICoreSerializeNode selected)
        {
            // Each child of this node is one module whose child nodes are read by fixed index: 0
            // inventory, 1 properties, 2 selection, 3 configuration, 4 channels, 5 ports.
            var node = pVal.Nodes.Item(0);
            for (int i = 0; i < node.Nodes.Count; i++)
            {
                var element = node.Nodes.Item(i);
                var position = ModulePositionFactory.Get(DeviceName, element.Elements.Item(Position).Value.ToString());
                MigrateTopologyData(topology, element, position);
                var channelsNode = element.Nodes.Item(4);
                var modulePortsNode = element.Nodes.Item(5);
                
                var moduleBlock = moduleBlocks.Nodes.Create("ModuleBlock");
                CreatePosition(moduleBlock, position);
                MigrateConfiguration(element, moduleBlock);
                
                moduleBlock.Nodes.Add(channelsNode);
                // Must run before MigrateChannelSelection, which reads and removes the first child
                // of each rebuilt channel node.
                MigrateChannels(channelsNode);
                
                moduleBlock.Nodes.Add(modulePortsNode);
                MigrateModulePorts(modulePortsNode);
                
                MigrateChannelSelection(channelsNode, moduleBlock);

                //Check if selected contains any element. If it does create selected block
                if (element.Nodes.Item(2).Elements.Count > 0)
                {
                    // Adds this module's Position under Selected only when its selection node
                    // holds at least one element.
                    CreatePosition(selected, position);  
                }
            }
        }

        /// <summary>
        /// Adds the configuration child unchanged, with no rewriting.
        /// </summary>
        private static void MigrateConfiguration(ICoreSerializeNode block, ICoreSerializeNode moduleBlock)
        {
            var configuration = block.Nodes.Item(3);
            moduleBlock.Nodes.Add(configuration);
        }

        /// <summary>
        /// Rebuilds the module's inventory data and properties from child nodes 0 and 1 and
        /// serializes them, with the given position, into the shared Topology node.
        /// </summary>
        private void MigrateTopologyData(ICoreSerializeNode topology, ICoreSerializeNode block,
            ModulePosition position)
        {
            var serInventoryData = block.Nodes.Item(0);
            var inventoryData = DeserializeInventoryData(serInventoryData);
            var properties = DeserializeProperties(block.Nodes.Item(1));

            var memento = new HWMemento(properties.Name, DeviceName, position, properties, inventoryData);
            var serializer = new TopologySerializer();
            serializer.SerializeHWObject(memento, topology);
        }

        private static void MigrateChannels(ICoreSerializeNode channels)
        {
            var cnodes = new CoreSerializeNodesClass();
            for (int j = 0; j < channels.Nodes.Count; j++)
            {
                var chNode = channels.Nodes.Item(j);
                
                // Takes the text after the first underscore, so "Ch_3" becomes "3"; a name with no
                // underscore throws IndexOutOfRangeException.
                var id = chNode.Name.Split('_')[1];

                var itemCloned = CloneSerializeNode(chNode);
                itemCloned.Attributes.Create("No").Value = id;

                cnodes.Add(itemCloned);
            }
            // The channels node keeps its identity but its children are replaced by the clones, in
            // the same order.
            MoveNodes(channels, cnodes);
        }

        private static void MoveNodes(ICoreSerializeNode destination, CoreSerializeNodesClass nodes)
        {
            destination.Nodes.RemoveAll();
            for (int j = 0; j < nodes.Count; j++)
            {
                destination.Nodes.Add(nodes.Item(j));
            }
        }

        /// <summary>
        /// Copies attributes and elements by name and value, and hands the child nodes over to the
        /// clone.
        /// </summary>
        private static ICoreSerializeNode CloneSerializeNode(ICoreSerializeNode original)
        {
            var cloned = new CoreSerializeNodeClass(original.Name);
            foreach (var attribute in original.Attributes)
            {
                cloned.Attributes.Create(attribute.Name).Value = attribute.Value;
            }
            foreach (var element in original.Elements)
            {
                cloned.Elements.Create(element.Name).Value = element.Value;
            }
            for (int j = 0; j < original.Nodes.Count; j++)
            {
                cloned.Nodes.Add(original.Nodes.Item(j));
            }
            // Clearing the original's child list leaves the children reachable only through the
            // clone.
            original.Nodes.RemoveAll();
            return cloned;
        }

        /// <summary>
        /// Writes one Channel entry per channel into a new Application/Channels node of the module
        /// block, in channel order, and removes each channel's first child.
        /// </summary>
        private static void MigrateChannelSelection(ICoreSerializeNode channels, ICoreSerializeNode moduleBlock)
        {
            var selectionNode = moduleBlock.Nodes.Create("Application").Nodes.Create("Channels");
            for (int j = 0; j < channels.Nodes.Count; j++)
            {
                var chNode = channels.Nodes.Item(j);
                var application = chNode.Nodes.Item(0);
                var selected = "False";
                // A channel counts as used when its first child node has any element.
                if (application.Elements.Count > 0)
                {
                    selected = "True";
                }
                chNode.Nodes.Remove(0);

                var channel = selectionNode.Nodes.Create("Channel");
                channel.Attributes.Create("Address").Value = "";
                channel.Attributes.Create("Used").Value = selected;
                
            }
        }

        /// <summary>
        /// Rebuilds each port node as a clone carrying a PortId attribute derived from its name.
        /// </summary>
        private static void MigrateModulePorts(ICoreSerializeNode modulePorts)
        {
            var cnodes = new CoreSerializeNodesClass();
            for (int j = 0; j < modulePorts.Nodes.Count; j++)
            {
                var portNode = modulePorts.Nodes.Item(j);
                var signalPosition = MakeDeserializedSignalPosition(portNode);

                var itemCloned = CloneSerializeNode(portNode);
                itemCloned.Attributes.Create("PortId").Value = signalPosition.GetId();

                cnodes.Add(itemCloned);
            }
            MoveNodes(modulePorts, cnodes);
        }

        private const string PortPrefix = "Port_";

        private static SignalPosition MakeDeserializedSignalPosition(ICoreSerializeNode portNode)
        {
            // Turns "Port_1_2" into "Port;1;2" and drops the five prefix characters, giving "1;2";
            // names must be at least as long as the prefix.
            return new SignalPosition(portNode.Name.Replace('_', ';').Substring(PortPrefix.Length));
        }
        
        /// <summary>
        /// Shared by module blocks and the Selected list, so both carry the same TypeId and Value
        /// for one module.
        /// </summary>
        private static void CreatePosition(ICoreSerializeNode selected, ModulePosition position)
        {
            var positionNode = selected.Nodes.Create(Position);
            positionNode.Attributes.Create("TypeId").Value = DeviceName;
            positionNode.Attributes.Create("Value").Value = position.GetId();
        }

        /// <summary>
        /// Builds the properties node from its Name attribute; only an IDataModelNode gets its
        /// content read from the serialized node, any other node is returned unread.
        /// </summary>
        internal static INode DeserializeProperties(ICoreSerializeNode propertiesNode)
        {
            var name = propertiesNode.Attributes.Item(Name).Value.ToString();
            var properties = new DataNodeCreator().CreateNode(name);
            if (properties is IDataModelNode dm)
            {
                ((ICoreSerialize)dm.ConsistentNode).Read(propertiesNode);
            }

            return properties;
        }

        /// <summary>
        /// Reads three masks from elements and three channel maps from child nodes 0, 1 and 2, in
        /// that order, and returns them under fixed keys.
        /// </summary>
        private IDictionary<string, object> DeserializeInventoryData(ICoreSerializeNode pVal)
        {
            DeserializeArray<int>(pVal.Elements.Item(SlotChanNo),
                out int[] chnlCnt);

            DeserializeArray<int>(pVal.Elements.Item(DigInMask),
                out int[] digInMap);

            int chNodesIndex = 0;

            DeserializeArray<int>(pVal.Elements.Item(DigOutMask),
                out int[] digOutMap); 

            ReadMultiDimArray<uint>(pVal.Nodes.Item(chNodesIndex), out uint[][] iopChnlMap);
            ++chNodesIndex;
            ReadMultiDimArray<uint>(pVal.Nodes.Item(chNodesIndex), out uint[][] anaChnlMap);
            ++chNodesIndex;
            ReadMultiDimArray<uint>(pVal.Nodes.Item(chNodesIndex), out uint[][] digChnlMap);
            ++chNodesIndex;

            // Both flags are parsed with the invariant culture so the result does not depend on
            // the host locale.
            var genericFlags = Convert.ToInt32(pVal.Elements.Item(GenericFlags).Value,
                CultureInfo.InvariantCulture);

            var diagInfoMap = Convert.ToInt32(pVal.Elements.Item(DiagInfoMask).Value,
                CultureInfo.InvariantCulture);

            return new Dictionary<string, object>
            {
                { "AnaChnlMap", anaChnlMap },
                {"DigChnlMap", digChnlMap },
                {"IopChnlMap", iopChnlMap },
                {DigInMask, digInMap },
                {"ChnlCnt", chnlCnt },
                {GenericFlags, genericFlags },
                {DiagInfoMask, diagInfoMap },
                {DigOutMask, digOutMap}
            };
        }

        /// <summary>
        /// A null value yields a null array; an empty string yields an empty array; otherwise the
        /// trimmed text is split on single spaces and each piece converted, so "1 2 3" gives {1, 2,
        /// 3}.
        /// </summary>
        private static void DeserializeArray<T>(ICoreSerializeElement element, out T[] map)
        {
            map = null;
            if (element.Value != null)
            {
                var arrayStr = element.Value.ToString();

                if (arrayStr.Length == 0)
                {
                    map = new T[0];
                    return;
                }

                // Values must be separated by exactly one space, since a doubled space leaves an
                // empty piece that Convert.ChangeType cannot convert.
                var elemStrs = arrayStr.Trim().Split(' ');
                map = new T[elemStrs.Length];
                for (int i = 0; i < elemStrs.Length; ++i)
                    map[i] = (T)Convert.ChangeType(elemStrs[i], typeof(T), CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Each element of the node becomes one row, parsed by DeserializeArray, so a row can be
        /// null or empty.
        /// </summary>
        private static void ReadMultiDimArray<T>(ICoreSerializeNode sn, out T[][] array)
        {
            // A node with no elements yields a null array rather than an empty one.
            if (sn.Elements.Count == 0)
            {
                array = null;
                return;
            }

            array = new T[sn.Elements.Count][];
            T[] val;
            for (int i = 0; i < sn.Elements.Count; ++i)
            {
                DeserializeArray(sn.Elements.Item(i), out val);
                array[i] = val;
            }
        }
    }   
}
