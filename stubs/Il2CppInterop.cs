// Stand-in for Il2CppInterop's runtime and the Il2CppSystem types that SearchMod uses. In the
// game these wrap objects of the IL2CPP runtime; here they are plain managed objects.
namespace Il2CppInterop.Runtime
{
    public static class Il2CppType
    {
        public static Il2CppSystem.Type Of<T>() => new Il2CppSystem.Type(typeof(T));
    }
}

namespace Il2CppInterop.Runtime.InteropTypes
{
    /// <summary>The base of every wrapped object, Unity's among them.</summary>
    public abstract class Il2CppObjectBase
    {
        /// <summary>The object as T, or null when it is not one.</summary>
        public T TryCast<T>() where T : Il2CppObjectBase => this as T;
    }
}

namespace Il2CppSystem
{
    /// <summary>An IL2CPP type, standing for the managed type it wraps.</summary>
    public class Type
    {
        public Type(System.Type managedType)
        {
            ManagedType = managedType;
        }

        public System.Type ManagedType { get; }
    }
}

namespace Il2CppSystem.Collections.Generic
{
    public class List<T>
    {
        private readonly System.Collections.Generic.List<T> _items = new System.Collections.Generic.List<T>();

        public int Count => _items.Count;

        public T this[int index]
        {
            get => _items[index];
            set => _items[index] = value;
        }

        public void Add(T item) => _items.Add(item);

        public Enumerator GetEnumerator() => new Enumerator(this);

        public class Enumerator
        {
            private readonly List<T> _list;
            private int _index = -1;

            public Enumerator(List<T> list)
            {
                _list = list;
            }

            public T Current => _list[_index];

            public bool MoveNext() => ++_index < _list.Count;
        }
    }
}
