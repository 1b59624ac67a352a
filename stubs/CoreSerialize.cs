// Stands in for the HostCoreServer host: its in-memory serialize-node tree.
using System.Collections;
using System.Runtime.CompilerServices;

namespace torneTec.HostCoreServer
{
    public interface ICoreSerialize
    {
        void Read(ICoreSerializeNode node);
        void Write(ICoreSerializeNode node);
    }

    public interface ICoreSerializeElement
    {
        string Name { get; }
        string Value { get; set; }
    }

    public interface ICoreSerializeNode
    {
        string Name { get; }
        int Version { get; set; }
        CoreSerializeElementsClass Attributes { get; }
        CoreSerializeElementsClass Elements { get; }
        CoreSerializeNodesClass Nodes { get; }
    }

    public class CoreSerializeNodeClass(string name) : ICoreSerializeNode
    {
        public string Name => name;
        public int Version { get; set; }
        public CoreSerializeElementsClass Attributes { get; } = new();
        public CoreSerializeElementsClass Elements { get; } = new();
        public CoreSerializeNodesClass Nodes { get; } = new();
    }

    public abstract class CoreSerializeCollection<T> : IEnumerable<T>
    {
        protected readonly List<T> items = new();

        public int Count => items.Count;

        public T Item(int index) => items[index];

        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class CoreSerializeElementsClass : CoreSerializeCollection<ICoreSerializeElement>
    {
        [IndexerName("Element")]
        public ICoreSerializeElement this[string name] => Item(name);

        public ICoreSerializeElement Item(string name) => items.First(item => item.Name == name);

        public int IsAvailable(string name) => items.Count(item => item.Name == name);

        public ICoreSerializeElement Create(string name)
        {
            var element = new CoreSerializeElement(name);
            items.Add(element);
            return element;
        }

        private sealed class CoreSerializeElement(string name) : ICoreSerializeElement
        {
            public string Name => name;
            public string Value { get; set; }
        }
    }

    public class CoreSerializeNodesClass : CoreSerializeCollection<ICoreSerializeNode>
    {
        [IndexerName("Node")]
        public ICoreSerializeNode this[int index] => items[index];

        public ICoreSerializeNode Create(string name)
        {
            var node = new CoreSerializeNodeClass(name);
            items.Add(node);
            return node;
        }

        public void Add(ICoreSerializeNode node) => items.Add(node);

        public void Remove(int index) => items.RemoveAt(index);

        public void RemoveAll() => items.Clear();
    }
}
