/*
 * Checks that Migrator turns a version 1 document into a HardwareTopology component with an
 * application part and module blocks, and that a version 2 node comes back as the same instance.
 */
using torneTec.HostCoreServer;
using torneTec.HostCoreServer.HWSystem.Serialization.Migrate;

public class MigratorTests
{
    [Fact]
    public void MigratesVersion1DocumentToHardwareTopology()
    {
        var component = new Migrator().Migrate(Version1Document.Create());

        Assert.Equal("Component", component.Name);
        Assert.Equal("HardwareTopology", component.Attributes["type"].Value);
        var application = component.Nodes[0];
        // The application's children must be Topology then Selected, in that order.
        Assert.Equal(["Topology", "Selected"], application.Nodes.Select(node => node.Name));
        Assert.Equal(3, application.Nodes[0].Nodes.Count);
        Assert.Equal(["1;0;1"], application.Nodes[1].Nodes.Select(position => position.Attributes["Value"].Value));

        var moduleBlocks = component.Nodes[1].Nodes.ToList();
        Assert.Equal(3, moduleBlocks.Count);
        // The middle of the three blocks is the one at 1;0;1, the same position listed under
        // Selected.
        var block = moduleBlocks[1];
        // The block's own name comes first, followed by its child names in order.
        Assert.Equal(["ModuleBlock", "Position", "Configuration", "Channels", "ModulePorts", "Application"],
            new[] { block }.Concat(block.Nodes).Select(node => node.Name));
        Assert.Equal("1;0;1", block.Nodes[0].Attributes["Value"].Value);
        Assert.Equal("1;0;1 gain", block.Nodes[1].Elements["Gain"].Value);
        Assert.Equal(["1", "2"], block.Nodes[2].Nodes.Select(channel => channel.Attributes["No"].Value));
        Assert.Equal("1;0;1 channel 2", block.Nodes[2].Nodes[1].Nodes[0].Elements["Offset"].Value);
        // The first module port takes its PortId from the block position.
        Assert.Equal("1;0;1", block.Nodes[3].Nodes[0].Attributes["PortId"].Value);
        Assert.Equal(["True", "False"], block.Nodes[4].Nodes[0].Nodes.Select(channel => channel.Attributes["Used"].Value));

        var version2 = new CoreSerializeNodeClass("HWSystem") { Version = 2 };
        // Version 2 input is returned as is, not copied.
        Assert.Same(version2, new Migrator().Migrate(version2));
    }
}
