// Stand-in for Jotunn's ConsoleCommand: the base of the mod's console commands.
namespace Jotunn.Entities
{
    public abstract class ConsoleCommand
    {
        public abstract string Name { get; }

        public abstract string Help { get; }

        public virtual bool IsCheat
        {
            get { return false; }
        }

        public abstract void Run(string[] args);
    }
}
