// Stand-in for the Unity engine (Unity.Collections, Unity.Jobs, Unity.Burst), not the engine: only what
// this project calls. Containers live on the managed heap and jobs run at once when scheduled.
using System;
using System.Collections.Generic;
using Unity.Jobs;

namespace Unity.Collections
{
    public enum Allocator { Temp, TempJob, Persistent }

    public class ReadOnlyAttribute : Attribute { }
    public class NativeDisableParallelForRestrictionAttribute : Attribute { }

    public struct NativeArray<T>
    {
        readonly T[] items;
        readonly int length;

        internal NativeArray(T[] items, int length) { this.items = items; this.length = length; }

        public bool IsCreated => items != null;
        public int Length => length;

        public T this[int index]
        {
            get => items[Check(index)];
            set => items[Check(index)] = value;
        }

        int Check(int index) => (uint)index < (uint)length ? index : throw new IndexOutOfRangeException($"Index {index} is out of range of '{length}' Length.");

        public void Dispose() { }
        public JobHandle Dispose(JobHandle dependsOn) => dependsOn;
    }

    public struct NativeList<T>
    {
        class Data { public T[] items = new T[4]; public int length; }
        Data data;

        public NativeList(Allocator allocator) => data = new Data();

        public bool IsCreated => data != null;
        public int Length => data.length;

        public T this[int index]
        {
            get => AsArray()[index];
            set { var view = AsArray(); view[index] = value; }
        }

        public void Add(T item)
        {
            if (data.length == data.items.Length) Array.Resize(ref data.items, data.length * 2);
            data.items[data.length++] = item;
        }

        public void AddRange(NativeArray<T> array)
        {
            for (int i = 0; i < array.Length; i++) Add(array[i]);
        }

        public void Clear() => data.length = 0;

        // A view over the list's memory, as in the engine.
        public NativeArray<T> AsArray() => new(data.items, data.length);

        public void Dispose() => data = null;
    }

    // Only what EnemyGrid calls: creating and disposing the map.
    public struct NativeParallelMultiHashMap<TKey, TValue>
    {
        Dictionary<TKey, List<TValue>> buckets;

        public NativeParallelMultiHashMap(int capacity, Allocator allocator) => buckets = new Dictionary<TKey, List<TValue>>(capacity);

        public bool IsCreated => buckets != null;
        public void Dispose() => buckets = null;
    }
}

namespace Unity.Jobs
{
    // Jobs run when scheduled, so a handle has nothing left to wait for.
    public struct JobHandle { }
}

namespace Unity.Burst
{
    public class BurstCompileAttribute : Attribute { }
}

namespace Unity.Burst.Intrinsics
{
    // Only the namespace is imported (EnemySpawnSystem).
    internal static class NamespaceMarker { }
}
