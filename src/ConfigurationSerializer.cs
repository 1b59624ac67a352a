using System;

using torneTec.HostCoreServer.HWSystem.Frame;
using torneTec.HostCoreServer.HWSystem.Frame.Builder;
using torneTec.HostCoreServer.HWSystem.Messages;
using torneTec.HostCoreServer.HWSystem.DataStorage;
using torneTec.HostCoreServer;

namespace torneTec.HostCoreServer.HWSystem.Serialization;
/// <summary>
/// Serializes and deserializes <see cref="IHWObjectConfiguration"/> objects.
/// </summary>
    public partial class ConfigurationSerializer
    {
        #region Members

        const string PluginInstalled = "PluginInstalled";
        private const string Type = "TypeId";
        private const string Value = "Value";
        private const string TopologyBuilderClass = "torneTec.HostCoreServer.HWSystem.Frame.Builder.ITopologyBuilder";
        private const string ModuleBlock = "ModuleBlock";
        private const string HardwareConfiguration = "HardwareConfiguration";

        ITopologyBuilder builder;

        private const string Position = "Position";

        #endregion

        #region Construction

        /// <summary>
        /// Constructs the class.
        /// </summary>
        public ConfigurationSerializer()
        {
            // The string must be the full name of the builder interface, because the builder is
            // resolved by name at run time.
            builder = AssemblyLoader.CreateObject<ITopologyBuilder>(TopologyBuilderClass);
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Reads the TypeId and Value attributes, as written by SerializeModulePosition and the
        /// migration's CreatePosition.
        /// </summary>
        internal static ModulePosition CreateModulePosition(ICoreSerializeNode position)
        {
            string type = position.Attributes[Type].Value;
            string moduleId = position.Attributes[Value].Value;

            return ModulePositionFactory.Get(type, moduleId);
        }

        #region PluginManagement

        private static void CheckIfPluginWasInstalled(ICoreSerializeNode block, IHWObjectConfiguration element)
        {
            if (block.Elements.IsAvailable(PluginInstalled) != 0)
            {
                bool pluginInstalled = Convert.ToBoolean(block.Elements[PluginInstalled].Value);
            }
        }

        #endregion

        /// <summary>
        /// Relies on the block's child order Position, Configuration, Channels, ModulePorts, so
        /// ports are expected at index 3.
        /// </summary>
        private static void DeserializeModulePorts(ICoreSerializeNode block, IModuleConfiguration element)
        {
            foreach (var childNode in block.Nodes[3].Nodes)
            {
                string portId = childNode.Attributes["PortId"].Value.ToString();
                var port = element.GetModulePort(new SignalPosition(portId));
                // A port with no stored configuration keeps its defaults.
                if (childNode.Nodes.Count > 0)
                {
                    DeserializeConfigurationNode(childNode.Nodes[0], port.Properties);
                }
            }
        }

        private static void DeserializeModuleChannels(ICoreSerializeNode block, IModuleConfiguration element)
        {
            foreach (var channelNode in block.Nodes[2].Nodes)
            {
                // No is 1-based and may be zero-padded: "01" and "1" both read as 1 and map to
                // Channels[0].
                var channelNo = Convert.ToInt32(channelNode.Attributes["No"].Value);

                IModuleChannel channel = element.Channels[channelNo - 1];
                if (channelNode.Nodes.Count > 0)
                {
                    DeserializeConfigurationNode(channelNode.Nodes[0], channel.ConfigData);
                }
            }
        }

        private static void DeserializeConfigurationNode(ICoreSerializeNode block, INode element)
        {
            // Nothing is read if the element has no Configuration node or that node is not a
            // data-model node.
            if (element.TryGetNode(Configuration, out INode configuration) == true)
            {
                if (configuration is IDataModelNode dm)
                {
                    ((ICoreSerialize)dm.ConsistentNode).Read(block);
                }
            }
        }

        private static void CheckIfCorrectVersion(ICoreSerializeNode pVal)
        {
            int version = pVal.Version;
        }
        #endregion

        /// <summary>
        /// The child order written here must match the fixed indices DeserializeBlock and its
        /// helpers read.
        /// </summary>
        private ICoreSerializeNode SerializeBlock(ICoreSerializeNode node, IModuleConfiguration module, IHWMemento memento)
        {
            var block = node.Nodes.Create(ModuleBlock);

            block.Version = 2;
            SerializeModulePosition(block, module.ModulePosition);

            // Adds a Configuration node only when the module has one, so later children sit at
            // lower indices when it is absent.
            SerializeConfiguration(module.ConfigData, block);
            SerializeChannels(module, block);
            SerializeModulePorts(module, block);
            SerializePluginInformation(module, block);

            return block;
        }

        internal static void SerializeModulePosition(ICoreSerializeNode block, ModulePosition pos)
        {
            var blockNode = block.Nodes.Create(Position);

            blockNode.Attributes.Create(Type).Value = pos.Type;
            blockNode.Attributes.Create(Value).Value = pos.GetId();
        }

        #region PluginManagement

        private static void SerializePluginInformation(IHWObjectConfiguration block, ICoreSerializeNode blockNode)
        {
        }
        #endregion

        private static void SerializeModulePorts(IModuleConfiguration module, ICoreSerializeNode block)
        {
            var modulePortsNode = block.Nodes.Create("ModulePorts");
            foreach (var modulePort in module.AllModulePorts)
            {
                var portNode = modulePortsNode.Nodes.Create("Port");
                portNode.Attributes.Create("PortId").Value = modulePort.SignalPosition.GetId();
                SerializeConfiguration(modulePort.Properties, portNode);
            }
        }

        protected void SerializeChannels(IModuleConfiguration module, ICoreSerializeNode block)
        {
            var channelsNode = block.Nodes.Create("Channels");
            foreach (var channel in module.Channels)
            {
                var channelNode = channelsNode.Nodes.Create("Channel");
                // "D2" pads to two digits, so channel 3 is written as "03".
                channelNode.Attributes.Create("No").Value = channel.ChannelNo.ToString("D2");
                SerializeConfiguration(channel.ConfigData, channelNode);
            }
        }
        private static void SerializeConfiguration(INode module, ICoreSerializeNode block)
        {
            INode configuration = GetConfiguration(module);
            if (configuration != null)
            {
                if (configuration is IDataModelNode dm)
                {
                    ((ICoreSerialize)dm.ConsistentNode).Write(block.Nodes.Create(Configuration));
                    // Runs on the whole block after the configuration is written.
                    TopologySerializer.StripInvalidCharacters(block);
                }
            }
        }

        private const string InitModuleTask = "Init.InitModule";
        private const string Configuration = "Configuration";

        private static INode GetConfiguration(INode block)
        {
            block.TryGetNode(Configuration, out INode result);
            return result;
        }

        #region ICoreSerializer Members
        /// <summary>
        /// ModuleBlock nodes also restore channels and ports. Any other node yields only position
        /// and configuration. Every failure is reported as a message and returns null instead of
        /// throwing.
        /// </summary>
        public IHWObjectConfiguration Deserialize(ICoreSerializeNode node, IMementoContainer container)
        {
            if (node.Name == ModuleBlock)
            {
                return DeserializeBlock(node, container);
            }

            CheckIfCorrectVersion(node);

            try
            {
                // Position is found by name, while the configuration is still taken from fixed
                // index 1.
                var position = CreateModulePosition(node.Nodes[TopologySerializer.GetIndex(node, Position)]);
                IHWMemento memento = container.GetSerializerMemento(position);
                try
                {
                    IHardwareObject hardwareObject = builder.CreateHardwareObject(memento);
                    ((IRunTask)hardwareObject).Run(InitModuleTask);

                    var result = hardwareObject.CreateConfigElement();

                    if (result != null)
                    {
                        DeserializeConfigurationNode(node.Nodes[1], result.ConfigData);
                    }

                    CheckIfPluginWasInstalled(node, result);

                    return result;
                }
                catch
                {
                    MessageFactory.MessageManager.Submit(new LoadConfigModuleFailed(position.DSNumber, position.Layer, position.Slot));
                }
            }
            catch
            {
                MessageFactory.MessageManager.Submit(new LoadModuleBlockFailed());
            }

            return null;
        }

        /// <summary>
        /// Modules become a ModuleBlock with channels and ports. Everything else becomes a
        /// HardwareConfiguration with only position and configuration.
        /// </summary>
        public ICoreSerializeNode Serialize(IHWObjectConfiguration configuration, IHWMemento memento, ICoreSerializeNode node)
        {
            if (configuration is IModuleConfiguration module)
            {
                return SerializeBlock(node, module, memento);
            }
            else
            {
                return SaveHardwareConfiguration(node, configuration);
            }
        }

        #endregion

        private IHWObjectConfiguration DeserializeBlock(ICoreSerializeNode block, IMementoContainer container)
        {
            try
            {
                var position = CreateModulePosition(block.Nodes[TopologySerializer.GetIndex(block, Position)]);
                IHWMemento memento = container.GetSerializerMemento(position);
                try
                {
                    IHardwareObject hardwareObject = builder.CreateHardwareObject(memento);
                    ((IRunTask)hardwareObject).Run(InitModuleTask);

                    var result = hardwareObject.CreateConfigElement();

                    if (result != null)
                    {
                        DeserializeConfigurationNode(block.Nodes[1], result.ConfigData);
                    }

                    // Only module configurations have channels and ports to restore.
                    if (result is IModuleConfiguration module)
                    {
                        DeserializeModuleChannels(block, module);
                        DeserializeModulePorts(block, module);
                    }

                    CheckIfPluginWasInstalled(block, result);

                    return result;
                }
                catch
                {
                    MessageFactory.MessageManager.Submit(new LoadConfigModuleFailed(position.DSNumber, position.Layer, position.Slot));
                }
            }
            catch
            {
                MessageFactory.MessageManager.Submit(new LoadModuleBlockFailed());
            }

            return null;
        }

        private static ICoreSerializeNode SaveHardwareConfiguration(ICoreSerializeNode node, IHWObjectConfiguration module)
        {
            var block = node.Nodes.Create(HardwareConfiguration);

            block.Version = 2;
            SerializeModulePosition(block, module.ModulePosition);
            SerializeConfiguration(module.ConfigData, block);
            SerializePluginInformation(module, block);

            return block;
        }
    }
