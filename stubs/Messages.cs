// Stands in for the HostCoreServer host: its messages, kept by the message manager for the host to show.
namespace torneTec.HostCoreServer.HWSystem.Messages
{
    public abstract record Message(string Text);

    public sealed record LoadConfigModuleFailed(int DSNumber, int Layer, int Slot)
        : Message($"The configuration of the module at DS {DSNumber}, layer {Layer}, slot {Slot} could not be loaded.");

    public sealed record LoadModuleBlockFailed() : Message("A module block could not be loaded.");

    public class MessageManager
    {
        public List<Message> Messages { get; } = new();

        public void Submit(Message message) => Messages.Add(message);
    }

    public static class MessageFactory
    {
        public static MessageManager MessageManager { get; } = new();
    }
}
