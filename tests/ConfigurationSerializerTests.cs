/*
 * Tests ConfigurationSerializer. A board and a module are built with TopologyBuilder and given
 * values in their configuration, channel and port data. They are saved into one node and loaded
 * back with the same memento container. A second test checks that a block with no matching
 * memento, or with no position at all, loads as null and submits the matching message.
 */
using torneTec.HostCoreServer;
using torneTec.HostCoreServer.HWSystem.Frame;
using torneTec.HostCoreServer.HWSystem.Frame.Builder;
using torneTec.HostCoreServer.HWSystem.Messages;
using torneTec.HostCoreServer.HWSystem.Serialization;

public class ConfigurationSerializerTests
{
    [Fact]
    public void SavesAndLoadsModuleAndBoardConfiguration()
    {
        var container = new MementoContainer();
        var port = new SignalPosition("1;0;3");
        var saved = new CoreSerializeNodeClass("ModuleBlocks");
        // The board has no inventory. The module's ChnlCnt of { 1, 2 } gives it two channels.
        foreach (var memento in new[] { Data.Memento("1;0", "DS1006", null), Data.Memento("1;0;3", "DS4002", new() { ["ChnlCnt"] = new[] { 1, 2 } }) })
        {
            container.AddMemento(memento);
            var configuration = new TopologyBuilder().CreateHardwareObject(memento).CreateConfigElement();
            Data.Set(Data.Configuration(configuration.ConfigData), "Gain", memento.Name + "\u0001");
            if (configuration is IModuleConfiguration module)
            {
                Data.Set(Data.Configuration(module.Channels[1].ConfigData), "Offset", "5");
                Data.Set(Data.Configuration(module.GetModulePort(port).Properties), "Level", "High");
            }
            // Both are saved under the same node, board first, which sets the indexes used below.
            new ConfigurationSerializer().Serialize(configuration, memento, saved);
        }

        // A board is saved as HardwareConfiguration and a module as ModuleBlock.
        Assert.Equal(["HardwareConfiguration", "ModuleBlock"], saved.Nodes.Select(node => node.Name));
        saved.Nodes[1].Nodes[2].Nodes[0].Nodes.Remove(0); // a channel saved without a configuration
        var board = new ConfigurationSerializer().Deserialize(saved.Nodes[0], container);
        var loaded = (IModuleConfiguration)new ConfigurationSerializer().Deserialize(saved.Nodes[1], container);

        Assert.Equal("DS1006", Data.Values(Data.Configuration(board.ConfigData))["Gain"]);
        Assert.Equal("DS4002", Data.Values(Data.Configuration(loaded.ConfigData))["Gain"]);
        Assert.Empty(Data.Values(Data.Configuration(loaded.Channels[0].ConfigData)));
        Assert.Equal("5", Data.Values(Data.Configuration(loaded.Channels[1].ConfigData))["Offset"]);
        Assert.Equal("High", Data.Values(Data.Configuration(loaded.GetModulePort(port).Properties))["Level"]);
    }

    [Fact]
    public void ReportsBlocksThatCannotBeLoaded()
    {
        // The manager is shared and static, so the list is cleared before each call and only that
        // call's messages are compared.
        var messages = MessageFactory.MessageManager.Messages;
        foreach (var name in new[] { "ModuleBlock", "HardwareConfiguration" })
        {
            var withoutMemento = new CoreSerializeNodeClass(name);
            // The block has a position but the container has no memento for it. That gives
            // LoadConfigModuleFailed with DS 2, layer 1 and slot 5.
            ConfigurationSerializer.SerializeModulePosition(withoutMemento, ModulePositionFactory.Get("RapidPro", "2;1;5"));
            messages.Clear();
            Assert.Null(new ConfigurationSerializer().Deserialize(withoutMemento, new MementoContainer()));
            Assert.Equal([new LoadConfigModuleFailed(2, 1, 5)], messages);

            messages.Clear();
            // A bare node with no position gives LoadModuleBlockFailed. Both block names behave
            // the same way.
            Assert.Null(new ConfigurationSerializer().Deserialize(new CoreSerializeNodeClass(name), new MementoContainer()));
            Assert.Equal([new LoadModuleBlockFailed()], messages);
        }
    }
}
