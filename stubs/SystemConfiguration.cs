// Stands in for the HostCoreServer host: its system configuration, which hands in blocks and their channels.
namespace torneTec.HostCoreServer.SystemConfiguration
{
    public interface IChannel
    {
        string Address { get; }
        bool IsUsed { get; set; }
    }

    public interface IBlock
    {
        IEnumerable<IChannel> SubBlocks { get; }
    }

    public class Channel(string address) : IChannel
    {
        public string Address => address;
        public bool IsUsed { get; set; }
    }

    public class Block(params IChannel[] subBlocks) : IBlock
    {
        public IEnumerable<IChannel> SubBlocks => subBlocks;
    }
}
