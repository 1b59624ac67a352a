// Stands in for the HostCoreServer host: its hardware frame model.
namespace torneTec.HostCoreServer.HWSystem.Frame
{
    public sealed record ModulePosition(string Type, string ModuleType, int DSNumber, int Layer, int Slot)
    {
        public string GetId() => ModuleType == ModulePositionFactory.Board ? $"{DSNumber};{Layer}" : $"{DSNumber};{Layer};{Slot}";
    }

    public static class ModulePositionFactory
    {
        public const string Board = "Board";
        public const string Module = "Module";

        // The id is "DSNumber;Layer" for a board and "DSNumber;Layer;Slot" for a module.
        public static ModulePosition Get(string type, string id)
        {
            var parts = id.Split(';').Select(int.Parse).ToArray();
            return parts.Length == 2
                ? new ModulePosition(type, Board, parts[0], parts[1], 0)
                : new ModulePosition(type, Module, parts[0], parts[1], parts[2]);
        }
    }

    public sealed record SignalPosition(string Id)
    {
        public string GetId() => Id;
    }

    public interface INode
    {
        string Name { get; }
        bool TryGetNode(string name, out INode node);
    }

    public interface IHWMemento : IEnumerable<KeyValuePair<string, object>>
    {
        string DeviceName { get; }
        ModulePosition ModulePosition { get; }
        string Name { get; }
        INode Properties { get; }
        object GetInventory(string name);
    }

    public interface IMementoContainer
    {
        void AddMemento(IHWMemento memento);
        IHWMemento GetSerializerMemento(ModulePosition position);
    }

    public class MementoContainer : IMementoContainer
    {
        private readonly Dictionary<ModulePosition, IHWMemento> mementos = new();

        public void AddMemento(IHWMemento memento) => mementos[memento.ModulePosition] = memento;

        public IHWMemento GetSerializerMemento(ModulePosition position) => mementos.GetValueOrDefault(position);
    }

    public interface IHardwareObject
    {
        IHWMemento GetMemento();
        IHWObjectConfiguration CreateConfigElement();
    }

    public interface IHWObjectConfiguration
    {
        ModulePosition ModulePosition { get; }
        INode ConfigData { get; }
    }

    public interface IModuleConfiguration : IHWObjectConfiguration
    {
        IReadOnlyList<IModuleChannel> Channels { get; }
        IEnumerable<IModulePort> AllModulePorts { get; }
        IModulePort GetModulePort(SignalPosition position);
    }

    public interface IModuleChannel
    {
        int ChannelNo { get; }
        INode ConfigData { get; }
    }

    public interface IModulePort
    {
        SignalPosition SignalPosition { get; }
        INode Properties { get; }
    }
}
