// Stands in for the HostCoreServer host: its migration framework, assembly loader and tasks.
using System.Reflection;

namespace torneTec.HostCoreServer
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class MigrationProviderAttribute(string id, int from, int to) : Attribute
    {
        public string Id => id;
        public int From => from;
        public int To => to;
    }

    public abstract class MigrationProviderBase<T>
    {
        protected MigrationProviderBase(Migrator<T> migrator)
        {
        }

        public abstract T MigrateItem(T item);
    }

    public abstract class Migrator<T>
    {
        protected abstract string GetItemMigrateId(T item);

        protected abstract int GetItemVersion(T item);

        // Runs the providers of the derived migrator's assembly, one version step after the other.
        public T Migrate(T item)
        {
            var id = GetItemMigrateId(item);
            var version = GetItemVersion(item);
            var providers = GetType().Assembly.GetTypes()
                .Select(type => (Type: type, Attribute: type.GetCustomAttribute<MigrationProviderAttribute>()))
                .Where(provider => provider.Attribute?.Id == id)
                .ToDictionary(provider => provider.Attribute.From);
            while (providers.TryGetValue(version, out var provider))
            {
                item = ((MigrationProviderBase<T>)Activator.CreateInstance(provider.Type, this)).MigrateItem(item);
                version = provider.Attribute.To;
            }
            return item;
        }
    }

    public static class AssemblyLoader
    {
        // Creates the type of that name, or for an interface the class that implements it.
        public static T CreateObject<T>(string typeName)
        {
            var types = AppDomain.CurrentDomain.GetAssemblies()
                .Where(assembly => !assembly.IsDynamic)
                .SelectMany(assembly => assembly.GetTypes())
                .ToList();
            var type = types.First(candidate => candidate.FullName == typeName);
            if (type.IsInterface)
            {
                type = types.First(candidate => candidate.IsClass && !candidate.IsAbstract && type.IsAssignableFrom(candidate));
            }
            return (T)Activator.CreateInstance(type);
        }
    }

    public interface IRunTask
    {
        void Run(string task);
    }
}
