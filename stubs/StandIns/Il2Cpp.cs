/*
 * Stand-in for Il2CppInterop and the game's Il2Cpp collections. Game objects are plain managed
 * objects, each with a made-up native address of its own. No native class or field is ever found,
 * so code that reads native statics takes its managed fallback.
 */
using Il2CppInterop.Runtime.InteropTypes;

namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        private static long _lastAddress = 0x10000;

        /// <summary>The object's native address: unique to it, never zero.</summary>
        public IntPtr Pointer { get; } = new(Interlocked.Add(ref _lastAddress, 0x10));

        public T TryCast<T>() where T : Il2CppObjectBase => this as T;
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    /// <summary>A native array of values; nothing of it is used, only its namespace is imported.</summary>
    public sealed class Il2CppStructArray<T> where T : unmanaged;
}

namespace Il2CppInterop.Runtime
{
    public static class Il2CppClassPointerStore<T>
    {
        public static IntPtr NativeClassPtr => IntPtr.Zero;
    }

    public static unsafe class IL2CPP
    {
        /// <summary>No native class is loaded here, so no field is ever found.</summary>
        public static IntPtr GetIl2CppField(IntPtr clazz, string fieldName) => IntPtr.Zero;

        public static void il2cpp_field_static_get_value(IntPtr field, void* value) => *(IntPtr*)value = IntPtr.Zero;
    }
}

namespace Il2CppSystem.Collections.Generic
{
    public class List<T> : System.Collections.Generic.List<T>
    {
        public List() { }
        public List(System.Collections.Generic.IEnumerable<T> items) : base(items) { }
    }

    public class Dictionary<TKey, TValue> : System.Collections.Generic.Dictionary<TKey, TValue> where TKey : notnull;
}
