// Stand-in for MelonLoader, the mod loader that hosts SearchMod in the game. No registry here
// serves it, so this holds only the members that SearchMod uses and that a host needs to load it.
using System;

namespace MelonLoader
{
    /// <summary>
    /// The base class of a mod. The loader creates the type named by the assembly's MelonInfo and
    /// calls OnInitializeMelon once.
    /// </summary>
    public abstract class MelonMod
    {
        public virtual void OnInitializeMelon()
        {
        }
    }

    /// <summary>Writes the mod's log lines to the console.</summary>
    public static class MelonLogger
    {
        public static void Msg(string text) => Console.WriteLine("[Msg] " + text);

        public static void Warning(string text) => Console.WriteLine("[Warning] " + text);

        public static void Error(string text) => Console.WriteLine("[Error] " + text);
    }

    /// <summary>Names the mod's type; the loader loads an assembly only through it.</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class MelonInfoAttribute : Attribute
    {
        public MelonInfoAttribute(Type type, string name, string version, string author)
        {
            SystemType = type;
            Name = name;
            Version = version;
            Author = author;
        }

        public Type SystemType { get; }
        public string Name { get; }
        public string Version { get; }
        public string Author { get; }
    }

    /// <summary>Names the game a mod is for; with no names it is for every game.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class MelonGameAttribute : Attribute
    {
        public MelonGameAttribute(string developer = null, string name = null)
        {
            Developer = developer;
            Name = name;
        }

        public string Developer { get; }
        public string Name { get; }
    }
}
