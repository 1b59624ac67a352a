// Stands in for the HostCoreServer host: the topology builder, which plays the device that a memento describes.
using torneTec.HostCoreServer.HWSystem.DataStorage;

namespace torneTec.HostCoreServer.HWSystem.Frame.Builder
{
    public interface ITopologyBuilder
    {
        IHardwareObject CreateHardwareObject(IHWMemento memento);
    }

    public class TopologyBuilder : ITopologyBuilder
    {
        public IHardwareObject CreateHardwareObject(IHWMemento memento) => new HardwareObject(memento);
    }

    internal sealed class HardwareObject(IHWMemento memento) : IHardwareObject, IRunTask
    {
        public IHWMemento GetMemento() => memento;

        public void Run(string task)
        {
            // The stand-in device has nothing to initialise.
        }

        // A board gets a plain configuration; a module one channel for each number of its "ChnlCnt" inventory.
        public IHWObjectConfiguration CreateConfigElement()
        {
            var position = memento.ModulePosition;
            if (position.ModuleType == ModulePositionFactory.Board)
            {
                return new HWObjectConfiguration(position);
            }
            return new ModuleConfiguration(position, (int[])memento.GetInventory("ChnlCnt"));
        }
    }

    internal class HWObjectConfiguration(ModulePosition position) : IHWObjectConfiguration
    {
        public ModulePosition ModulePosition => position;
        public INode ConfigData { get; } = DataNode.WithConfiguration();
    }

    internal sealed class ModuleConfiguration(ModulePosition position, int[] channelNumbers)
        : HWObjectConfiguration(position), IModuleConfiguration
    {
        private readonly List<IModulePort> ports = new();

        public IReadOnlyList<IModuleChannel> Channels { get; } =
            channelNumbers.Select(number => (IModuleChannel)new ModuleChannel(number)).ToList();

        public IEnumerable<IModulePort> AllModulePorts => ports;

        public IModulePort GetModulePort(SignalPosition position)
        {
            var port = ports.Find(candidate => candidate.SignalPosition == position);
            if (port == null)
            {
                port = new ModulePort(position);
                ports.Add(port);
            }
            return port;
        }
    }

    internal sealed class ModuleChannel(int channelNo) : IModuleChannel
    {
        public int ChannelNo => channelNo;
        public INode ConfigData { get; } = DataNode.WithConfiguration();
    }

    internal sealed class ModulePort(SignalPosition signalPosition) : IModulePort
    {
        public SignalPosition SignalPosition => signalPosition;
        public INode Properties { get; } = DataNode.WithConfiguration();
    }
}
