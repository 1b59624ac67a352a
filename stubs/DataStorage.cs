// Stands in for the HostCoreServer host: its data storage, named nodes with child nodes and string values.
using torneTec.HostCoreServer.HWSystem.Frame;

namespace torneTec.HostCoreServer.HWSystem.DataStorage
{
    public interface IDataModelNode : INode
    {
        object ConsistentNode { get; }
    }

    public class DataNodeCreator
    {
        public INode CreateNode(string name) => new DataNode(name);
    }

    internal sealed class DataNode(string name, params INode[] nodes) : IDataModelNode, ICoreSerialize
    {
        private readonly Dictionary<string, string> values = new();

        // The data of a configuration element: a node that holds a "Configuration" node.
        public static DataNode WithConfiguration() => new("ConfigData", new DataNode("Configuration"));

        public string Name => name;

        public object ConsistentNode => this;

        public bool TryGetNode(string childName, out INode node)
        {
            node = Array.Find(nodes, child => child.Name == childName);
            return node != null;
        }

        public void Read(ICoreSerializeNode node)
        {
            foreach (var element in node.Elements)
            {
                values[element.Name] = element.Value;
            }
        }

        public void Write(ICoreSerializeNode node)
        {
            foreach (var value in values)
            {
                node.Elements.Create(value.Key).Value = value.Value;
            }
        }
    }
}
