// Does the host's part: migrates a version-1 document, loads it and saves it again.
using torneTec.HostCoreServer;
using torneTec.HostCoreServer.HWSystem.Frame;
using torneTec.HostCoreServer.HWSystem.Messages;
using torneTec.HostCoreServer.HWSystem.Serialization;
using torneTec.HostCoreServer.HWSystem.Serialization.Migrate;
using torneTec.HostCoreServer.SystemConfiguration;

// The migrated result is used as a component: its first child holds the application data and its
// second child holds one module block per hardware object. The code below depends on that order.
var component = new Migrator().Migrate(Version1Document.Create());
// Filled by the application deserialization on the next line, then read by
// ConfigurationSerializer.Deserialize and GetSerializerMemento in the loop. The container must
// therefore be filled before the loop runs.
var container = new MementoContainer();
var applicationSerializer = new ApplicationSerializer();
var configurationSerializer = new ConfigurationSerializer();
// The callback runs for each selected position. For this document the test expects only "1;0;1".
applicationSerializer.Deserialize(position => Console.WriteLine($"selected {position.GetId()}"), component.Nodes[0], container);

// A fresh tree for saving. ModuleBlocks becomes its first child and Application its second,
// because Application is created only after the loop.
var saved = new CoreSerializeNodeClass("Component");
var moduleBlocks = saved.Nodes.Create("ModuleBlocks");
var positions = new List<ModulePosition>();
foreach (var moduleBlock in component.Nodes[1].Nodes)
{
    var configuration = configurationSerializer.Deserialize(moduleBlock, container);
    // A block that cannot be loaded gives null, and the tests show a message is submitted for it.
    // It is skipped, so its position is also left out of the saved Application node.
    if (configuration == null)
    {
        continue;
    }

    positions.Add(configuration.ModulePosition);
    var savedBlock = configurationSerializer.Serialize(configuration, container.GetSerializerMemento(configuration.ModulePosition), moduleBlocks);
    if (configuration is IModuleConfiguration module)
    {
        // Boards are skipped here. For a module, each channel's address is its number as text.
        // Example: DS4002 with channels 1 and 2 gives addresses "1" and "2"; the old block then
        // marks the first as used (the test expects true, false), and that usage is written to the
        // saved block.
        var block = new Block(module.Channels.Select(channel => (IChannel)new Channel(channel.ChannelNo.ToString())).ToArray());
        applicationSerializer.Deserialize(block, moduleBlock);
        applicationSerializer.Serialize(block, savedBlock);
    }
}
// Passes every loaded position in loop order. The test shows the written node lists these
// positions and holds one memento per distinct position.
applicationSerializer.Serialize(positions, saved.Nodes.Create("Application"), container);

Print(saved, "");
// The message manager is shared and static, so every message submitted during the run is printed
// here.
foreach (var message in MessageFactory.MessageManager.Messages)
{
    Console.WriteLine(message.Text);
}

// Prints one line per node, attributes before elements, with children indented two more spaces. A
// null value prints as empty quotes.
static void Print(ICoreSerializeNode node, string indent)
{
    var values = node.Attributes.Concat(node.Elements).Select(item => $" {item.Name}=\"{item.Value}\"");
    Console.WriteLine($"{indent}{node.Name}{string.Concat(values)}");
    foreach (var child in node.Nodes)
    {
        Print(child, indent + "  ");
    }
}

// A small version-1 HWSystem document: a board, a selected module with two channels (the first used)
// and a port, and a module with one channel.
public static class Version1Document
{
    public static ICoreSerializeNode Create()
    {
        // Version 1 tells the migration where to start.
        var root = new CoreSerializeNodeClass("HWSystem") { Version = 1 };
        var hwObjects = root.Nodes.Create("System").Nodes.Create("HWObjects");
        // Position "1;0" has two parts, so it is a board. The other two positions have three parts
        // and are modules.
        AddHWObject(hwObjects, "1;0", "DS1006", "", false, [], []);
        AddHWObject(hwObjects, "1;0;1", "DS4002", "1 2", true, [true, false], ["Port_1_0_1"]);
        AddHWObject(hwObjects, "1;0;2", "DS2211", "1", false, [false], []);
        return root;
    }

    /// <summary>
    /// The used array, not the channels string, decides how many Channel_n nodes are made. Example:
    /// "1;0;1" gets Channel_1 with Used set to 1 and Channel_2 without it.
    /// </summary>
    private static void AddHWObject(ICoreSerializeNode hwObjects, string position, string name, string channels,
        bool selected, bool[] used, string[] ports)
    {
        var hwObject = AddNode(hwObjects, "HWObject", ("Position", position));
        var inventory = AddNode(hwObject, "Inventory", ("SlotChanNo", channels), ("DigInMask", "1 0"), ("DigOutMask", ""),
            ("GenericFlags", "4"), ("DiagInfoMask", "7"));
        // Two elements named "Row", because Create appends and allows duplicate names.
        AddNode(inventory, "IoChnlMap", ("Row", "1 2"), ("Row", "3"));
        AddNode(inventory, "AnalogChannelMap");
        AddNode(inventory, "DigitalChannelMap", ("Row", ""));
        AddNode(hwObject, "Properties", ("Serial", $"{name}-0815")).Attributes.Create("Name").Value = name;
        // The Selected element exists only for a selected object. An unselected one gets an empty
        // Selection node.
        AddNode(hwObject, "Selection", selected ? [("Selected", "1")] : []);
        AddNode(hwObject, "Configuration", ("Gain", $"{position} gain"));
        var channelsNode = AddNode(hwObject, "Channels");
        for (var index = 0; index < used.Length; index++)
        {
            var channel = AddNode(channelsNode, $"Channel_{index + 1}");
            AddNode(channel, "Application", used[index] ? [("Used", "1")] : []);
            // The value embeds the position and channel number, so the test can find "1;0;1
            // channel 2".
            AddNode(channel, "Configuration", ("Offset", $"{position} channel {index + 1}"));
        }
        var portsNode = AddNode(hwObject, "ModulePorts");
        foreach (var port in ports)
        {
            // Each port becomes a node named after the port, holding a Configuration node. The
            // test finds "Port_1_0_1 level" through signal position "1;0;1".
            AddNode(AddNode(portsNode, port), "Configuration", ("Level", $"{port} level"));
        }
    }

    /// <summary>
    /// Adds elements in the given order and returns the new child, so calls can be nested.
    /// </summary>
    private static ICoreSerializeNode AddNode(ICoreSerializeNode parent, string name, params (string Name, string Value)[] elements)
    {
        var node = parent.Nodes.Create(name);
        foreach (var element in elements)
        {
            node.Elements.Create(element.Name).Value = element.Value;
        }
        return node;
    }
}
