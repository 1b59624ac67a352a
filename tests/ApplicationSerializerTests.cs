/*
 * Tests ApplicationSerializer round trips. First, mementos and positions are saved to an
 * Application node and read back into an empty container. Second, a migrated version-1 document
 * loads with its selection, configuration, channel and port data and channel usage. Third, channel
 * usage alone is saved and read through a block node. Values in data nodes are read and set
 * through the Data helpers.
 */
using torneTec.HostCoreServer;
using torneTec.HostCoreServer.HWSystem.Frame;
using torneTec.HostCoreServer.HWSystem.Serialization;
using torneTec.HostCoreServer.HWSystem.Serialization.Migrate;
using torneTec.HostCoreServer.SystemConfiguration;

public class ApplicationSerializerTests
{
    [Fact]
    public void SavesAndLoadsTopologyAndSelection()
    {
        // Covers a scalar, an int array, a jagged uint array with an empty item and a null item,
        // and a null value. Each must come back equal and with the same runtime type.
        var inventory = new Dictionary<string, object>
        {
            ["GenericFlags"] = 4,
            ["ChnlCnt"] = new[] { 1, 2 },
            ["IopChnlMap"] = new[] { new uint[] { 1, 2 }, new uint[0], null },
            ["AnaChnlMap"] = null,
        };
        var board = Data.Memento("1;0", "DS1006", null);
        var module = Data.Memento("1;0;1", "DS4002", inventory);
        var container = new MementoContainer();
        foreach (var memento in new[] { board, module, Data.Memento("1;0;2", "DS2211", null) })
        {
            container.AddMemento(memento);
        }

        var node = new CoreSerializeNodeClass("Application");
        new ApplicationSerializer().Serialize([module.ModulePosition, module.ModulePosition, board.ModulePosition], node, container);
        Assert.Equal(2, node.Nodes[0].Nodes.Count);
        // The second child lists the positions as given, repeats included, each as a "Value"
        // attribute holding its id.
        Assert.Equal(["1;0;1", "1;0;1", "1;0"], node.Nodes[1].Nodes.Select(position => position.Attributes["Value"].Value));

        var loaded = new MementoContainer();
        var selected = new List<ModulePosition>();
        // Reads into an empty container. The callback gets the module position twice and never the
        // board position.
        new ApplicationSerializer().Deserialize(selected.Add, node, loaded);
        Assert.Equal([module.ModulePosition, module.ModulePosition], selected);
        foreach (var memento in new[] { board, module })
        {
            var copy = loaded.GetSerializerMemento(memento.ModulePosition);
            Assert.Equal((memento.Name, memento.DeviceName, memento.ModulePosition), (copy.Name, copy.DeviceName, copy.ModulePosition));
            Assert.Equal(Data.Values(memento.Properties), Data.Values(copy.Properties));
            Assert.Equal(memento.Count(), copy.Count());
            foreach (var entry in memento)
            {
                Assert.Equal(entry.Value, copy.GetInventory(entry.Key));
                // Also compares runtime types, so a value read back as another type fails even if
                // it prints the same.
                Assert.Equal(entry.Value?.GetType(), copy.GetInventory(entry.Key)?.GetType());
            }
        }
    }

    [Fact]
    public void LoadsMigratedVersion1Document()
    {
        // Follows the same path as the example program.
        var component = new Migrator().Migrate(Version1Document.Create());
        var container = new MementoContainer();
        var selected = new List<ModulePosition>();
        new ApplicationSerializer().Deserialize(selected.Add, component.Nodes[0], container);
        // Only the second HWObject of the document carries Selected.
        Assert.Equal(["1;0;1"], selected.Select(position => position.GetId()));

        var blocks = component.Nodes[1].Nodes.ToList();
        var configurations = blocks.Select(block => new ConfigurationSerializer().Deserialize(block, container)).ToList();
        // One configuration per block, in document order with the board first.
        Assert.Equal(["1;0", "1;0;1", "1;0;2"], configurations.Select(configuration => configuration.ModulePosition.GetId()));
        var module = (IModuleConfiguration)configurations[1];
        Assert.Equal("1;0;1 gain", Data.Values(Data.Configuration(module.ConfigData))["Gain"]);
        Assert.Equal("1;0;1 channel 2", Data.Values(Data.Configuration(module.Channels[1].ConfigData))["Offset"]);
        Assert.Equal("Port_1_0_1 level", Data.Values(Data.Configuration(module.GetModulePort(new SignalPosition("1;0;1")).Properties))["Level"]);

        // Fresh channels start unused. Deserialize must set the first from the document, where
        // only Channel_1 has Used.
        var channels = new[] { new Channel("1"), new Channel("2") };
        new ApplicationSerializer().Deserialize(new Block(channels), blocks[1]);
        Assert.Equal([true, false], channels.Select(channel => channel.IsUsed));
    }

    [Fact]
    public void SavesAndLoadsChannelUsage()
    {
        var node = new CoreSerializeNodeClass("ModuleBlock");
        // Channel B keeps the default IsUsed of false.
        new ApplicationSerializer().Serialize(new Block(new Channel("A") { IsUsed = true }, new Channel("B")), node);

        var channels = new[] { new Channel("A"), new Channel("B") };
        new ApplicationSerializer().Deserialize(new Block(channels), node);
        Assert.Equal([true, false], channels.Select(channel => channel.IsUsed));
    }
}
