/*
 * Test helpers. They reach the "Configuration" child of configuration data, move single values in
 * and out of data nodes through a temporary serialize node, and build mementos for the tests.
 */
using torneTec.HostCoreServer;
using torneTec.HostCoreServer.HWSystem.DataStorage;
using torneTec.HostCoreServer.HWSystem.Frame;
using torneTec.HostCoreServer.HWSystem.Serialization.Migrate;

// Sets and reads data node values through ICoreSerialize, as the library does.
internal static class Data
{
    public static INode Configuration(INode configData)
    {
        configData.TryGetNode("Configuration", out var configuration);
        return configuration;
    }

    /// <summary>
    /// Wraps the value in a temporary node with one element and hands it to Read. The cast throws
    /// if the node is not a data model node.
    /// </summary>
    public static void Set(INode node, string name, string value)
    {
        var values = new CoreSerializeNodeClass("Values");
        values.Elements.Create(name).Value = value;
        ((ICoreSerialize)((IDataModelNode)node).ConsistentNode).Read(values);
    }

    /// <summary>
    /// Write copies the node's values into a temporary node's elements. ToDictionary throws if two
    /// elements share a name.
    /// </summary>
    public static Dictionary<string, string> Values(INode node)
    {
        var values = new CoreSerializeNodeClass("Values");
        ((ICoreSerialize)((IDataModelNode)node).ConsistentNode).Write(values);
        return values.Elements.ToDictionary(element => element.Name, element => element.Value);
    }

    /// <summary>
    /// The device name and position type are always "RapidPro". The name passed in becomes both the
    /// memento's Name and the properties node's name, and Serial is set to that name plus "-1".
    /// </summary>
    public static IHWMemento Memento(string id, string name, Dictionary<string, object> inventory)
    {
        var properties = new DataNodeCreator().CreateNode(name);
        Set(properties, "Serial", name + "-1");
        return new HWMemento(name, "RapidPro", ModulePositionFactory.Get("RapidPro", id), properties, inventory);
    }
}
