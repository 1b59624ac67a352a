/*
 * Writes and reads an application definition to and from a tree of serialization nodes. One
 * Serialize/Deserialize pair stores each channel's Address and Used flag under
 * Application/Channels, and restores Used by matching channels to stored nodes by position. The
 * other pair stores hardware object mementos under a Topology node and the chosen module positions
 * under a Selected node. When reading these back, it adds the mementos to a container and passes
 * each non-Board position to a select callback.
 */
using System;
using System.Collections.Generic;
using torneTec.HostCoreServer.HWSystem.Frame;
using torneTec.HostCoreServer.SystemConfiguration;

namespace torneTec.HostCoreServer.HWSystem.Serialization;
/// <summary>
/// This class is responsible for serializing the application definition.
/// </summary>
    public class ApplicationSerializer
    {
        #region Members

        /// <summary>
        /// Node and attribute names shared by Serialize and Deserialize, so both sides always use
        /// the same strings.
        /// </summary>
        private const string Address = "Address";
        private const string Channel = "Channel";
        private const string Channels = "Channels";
        private const string Application = "Application";
        private const string Used = "Used";
        private string deviceName;

        #endregion

        #region Public Methods

        public void Deserialize(SelectDelegate select, ICoreSerializeNode node, IMementoContainer container)
        {
            // Children are read by position, not by name: the first child's entries are hardware
            // objects whose mementos go into the container, and the second child's entries are
            // module positions.
            foreach (var child in node.Nodes[0].Nodes)
            {
                var memento = new TopologySerializer().DeserializeHWObject(child).GetMemento();

                container.AddMemento(memento);
            }

            foreach (var child in node.Nodes[1].Nodes)
            {
                var position = ConfigurationSerializer.CreateModulePosition(child);
                // Positions whose module type is "Board" are read but never passed to select.
                if (position.ModuleType != "Board")
                {
                    select(position);
                }
            }
        }

        public void Deserialize(IBlock configurationObject, ICoreSerializeNode node)
        {
            // Without an Application child there is nothing to restore, so the block is left
            // unchanged.
            var applicationNode = GetNode(Application, node);
            if (applicationNode == null)
            {
                return;
            }

            if (configurationObject.SubBlocks != null)
            {
                var channelsNode = GetNode(Channels, applicationNode);

                // Channels are matched to stored nodes by order, not by Address, so the stored
                // Channel nodes must follow the same order as SubBlocks.
                foreach (var keyValuePair in GetChannelIterator(configurationObject, channelsNode))
                {
                    // Serialize writes bool.ToString, for example "True", which Convert.ToBoolean
                    // parses back to true.
                    keyValuePair.Key.IsUsed = Convert.ToBoolean(keyValuePair.Value.Attributes[Used].Value);
                }
            }
        }

        public void Serialize(IBlock configurationObject, ICoreSerializeNode node)
        {
            // A new Application node is always added, even when the block has no sub-blocks; in
            // that case no Channels node is created under it.
            var applicationNode = node.Nodes.Create(Application);

            if (configurationObject.SubBlocks != null)
            {
                var channelsNode = applicationNode.Nodes.Create(Channels);

                // Every sub-block is treated as an IChannel.
                foreach (IChannel channel in configurationObject.SubBlocks)
                {
                    var channelNode = channelsNode.Nodes.Create(Channel);

                    channelNode.Attributes.Create(Address).Value = channel.Address;
                    channelNode.Attributes.Create(Used).Value = channel.IsUsed.ToString();
                }
            }
        }

        public void Serialize(IEnumerable<ModulePosition> selected, ICoreSerializeNode node, IMementoContainer container)
        {
            // Records the positions of mementos already written, so a hardware object reached from
            // several selected positions appears only once under Topology.
            List<ModulePosition> list = new List<ModulePosition>();
            var topologyNode = GetNode("Topology", node);
            var selectedNode = GetNode("Selected", node);

            // Existing Topology and Selected nodes are reused and appended to, and missing ones
            // are created.
            if (topologyNode == null)
            {
                topologyNode = node.Nodes.Create("Topology");
            }

            if (selectedNode == null)
            {
                selectedNode = node.Nodes.Create("Selected");
            }

            foreach (var position in selected)
            {
                // A position with no memento in the container is skipped, so it is written to
                // neither Topology nor Selected.
                var memento = container.GetSerializerMemento(position);
                if (memento != null)
                {
                    if (!list.Contains(memento.ModulePosition))
                    {
                        list.Add(memento.ModulePosition);
                        new TopologySerializer().SerializeHWObject(memento, topologyNode);
                    }

                    // For example, if selected positions A and B both resolve to a memento at
                    // position M, Topology gets one entry for M while Selected gets both A and B.
                    ConfigurationSerializer.SerializeModulePosition(selectedNode, position);
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Lazily pairs the nth sub-block with the nth child of the Channels node.
        /// </summary>
        static IEnumerable<KeyValuePair<IChannel, ICoreSerializeNode>> GetChannelIterator(IBlock configurationObject,
            ICoreSerializeNode channels)
        {
            var index = 0;
            foreach (IChannel channel in configurationObject.SubBlocks)
            {
                var childNode = channels.Nodes[index];
                yield return new KeyValuePair<IChannel, ICoreSerializeNode>(channel, childNode);
                index++;
            }
        }

        /// <summary>
        /// Linear search that returns the first child with exactly this name, or null when there is
        /// none.
        /// </summary>
        static ICoreSerializeNode GetNode(string name, ICoreSerializeNode parent)
        {
            for (var child = 0; child < parent.Nodes.Count; child++)
            {
                if (parent.Nodes[child].Name == name)
                {
                    return parent.Nodes[child];
                }
            }

            return null;
        }
        #endregion
    }
