// Stand-in for the Unity engine (Unity.Entities, Unity.Transforms), not the engine: only what this project
// calls. Entities and components live in memory, systems run on the calling thread, jobs run at once, and
// baking turns GameObjects into entities.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;

namespace Unity.Entities
{
    public interface IComponentData { }

    // Keeps an entity out of queries; Instantiate leaves it off the copy.
    public struct Prefab : IComponentData { }

    public record struct Entity(int Index, int Version)
    {
        public static Entity Null => default;
    }

    public record struct ComponentType(Type Type)
    {
        /// <summary>
        /// Carries no read-only mark here, so ReadOnly&lt;T&gt;() equals typeof(T); Unity's marks
        /// the access as read-only.
        /// </summary>
        public static ComponentType ReadOnly<T>() => new(typeof(T));
        public static implicit operator ComponentType(Type type) => new(type);
    }

    public enum TransformUsageFlags { None, Dynamic }

    public class EntityManager
    {
        // Index 0 stays empty, so Entity.Null never exists. Struct components are kept in a StrongBox, so
        // RefRW, lookups and jobs write to the stored value; component objects are kept as they are.
        readonly List<Dictionary<Type, object>> entities = new() { null };

        public Entity CreateEntity()
        {
            entities.Add(new Dictionary<Type, object>());
            return new Entity(entities.Count - 1, 1);
        }

        // Loads scene data, as a subscene does: a new entity with these component values.
        public Entity CreateEntity(params IComponentData[] components)
        {
            var e = CreateEntity();
            foreach (var c in components)
                entities[e.Index][c.GetType()] = Activator.CreateInstance(typeof(StrongBox<>).MakeGenericType(c.GetType()), c);
            return e;
        }

        /// <summary>
        /// Every entity keeps version 1 and destroyed indices are never reused here, whereas Unity
        /// reuses a destroyed entity's index with a higher version.
        /// </summary>
        public bool Exists(Entity e) => e.Version == 1 && e.Index > 0 && e.Index < entities.Count && entities[e.Index] != null;
        public void DestroyEntity(Entity e) => entities[e.Index] = null;

        public void DestroyEntity(EntityQuery query)
        {
            foreach (var e in query.Entities()) DestroyEntity(e);
        }

        public bool HasComponent<T>(Entity e) => Exists(e) && entities[e.Index].ContainsKey(typeof(T));
        public void AddComponent<T>(Entity e) where T : struct => AddComponentData(e, default(T));
        public void AddComponentData<T>(Entity e, T value) where T : struct => entities[e.Index][typeof(T)] = new StrongBox<T>(value);
        public T GetComponentData<T>(Entity e) where T : struct => Stored<T>(e).Value;
        public void SetComponentData<T>(Entity e, T value) where T : struct => Stored<T>(e).Value = value;
        public void AddComponentObject(Entity e, object component) => entities[e.Index][component.GetType()] = component;
        /// <summary>
        /// A missing component object gives null here, where Unity throws.
        /// </summary>
        public T GetComponentObject<T>(Entity e) => entities[e.Index].TryGetValue(typeof(T), out var o) ? (T)o : default;
        public EntityQuery CreateEntityQuery(params ComponentType[] types) => new(this, types.Select(t => t.Type).ToList());

        public Entity Instantiate(Entity prefab)
        {
            var copy = CreateEntity();
            foreach (var (type, value) in entities[prefab.Index])
                if (type != typeof(Prefab))
                    entities[copy.Index][type] = value is IStrongBox box ? Activator.CreateInstance(value.GetType(), box.Value) : value;
            return copy;
        }

        internal StrongBox<T> Stored<T>(Entity e) => (StrongBox<T>)entities[e.Index][typeof(T)];
        internal IStrongBox Stored(Entity e, Type type) => (IStrongBox)entities[e.Index][type];

        internal List<Entity> Matching(ICollection<Type> all)
        {
            var found = new List<Entity>();
            for (int i = 1; i < entities.Count; i++)
                if (entities[i] is { } c && !c.ContainsKey(typeof(Prefab)) && all.All(c.ContainsKey))
                    found.Add(new Entity(i, 1));
            return found;
        }
    }

    public class EntityQuery
    {
        readonly EntityManager manager;
        readonly List<Type> all;

        internal EntityQuery(EntityManager manager, List<Type> all) { this.manager = manager; this.all = all; }

        internal List<Entity> Entities() => manager.Matching(all);

        public bool IsEmptyIgnoreFilter => Entities().Count == 0;

        public Entity GetSingletonEntity()
        {
            var found = Entities();
            if (found.Count != 1)
                throw new InvalidOperationException($"GetSingletonEntity() needs exactly one entity with {string.Join(", ", all.Select(t => t.Name))} but there are {found.Count}.");
            return found[0];
        }

        public NativeArray<Entity> ToEntityArray(Allocator allocator) => Array(Entities());
        public NativeArray<T> ToComponentDataArray<T>(Allocator allocator) where T : struct => Array(Entities().Select(manager.GetComponentData<T>).ToList());

        static NativeArray<T> Array<T>(List<T> items) => new(items.ToArray(), items.Count);
    }

    public interface IQueryTypeParameter { }

    public readonly struct RefRW<T> : IQueryTypeParameter where T : struct
    {
        readonly StrongBox<T> box;
        internal RefRW(StrongBox<T> box) => this.box = box;
        public ref T ValueRW => ref box.Value;
        public ref readonly T ValueRO => ref box.Value;
    }

    public readonly struct RefRO<T> : IQueryTypeParameter where T : struct
    {
        readonly StrongBox<T> box;
        internal RefRO(StrongBox<T> box) => this.box = box;
        public ref readonly T ValueRO => ref box.Value;
    }

    public struct ComponentLookup<T> where T : struct
    {
        readonly EntityManager manager;
        internal ComponentLookup(EntityManager manager) => this.manager = manager;

        public bool HasComponent(Entity e) => manager.HasComponent<T>(e);
        /// <summary>
        /// Read-only here; Unity's indexer can also set the value.
        /// </summary>
        public T this[Entity e] => manager.GetComponentData<T>(e);
        public RefRW<T> GetRefRW(Entity e) => new(manager.Stored<T>(e));

        // The lookup reads the store itself, so there is nothing to refresh.
        public void Update(ref SystemState state) { }
    }

    public class QueryEnumerable<T1> : IEnumerable<T1> where T1 : struct, IQueryTypeParameter
    {
        readonly EntityManager manager;
        readonly List<Type> all = new() { SystemAPI.ComponentOf<T1>() };

        internal QueryEnumerable(EntityManager manager) => this.manager = manager;

        public QueryEnumerable<T1> WithAll<T>()
        {
            all.Add(typeof(T));
            return this;
        }

        public IEnumerable<(T1, Entity)> WithEntityAccess() => manager.Matching(all).Select(e => (SystemAPI.Ref<T1>(manager, e), e));
        public IEnumerator<T1> GetEnumerator() => WithEntityAccess().Select(pair => pair.Item1).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class SystemAPI
    {
        static EntityManager Manager => SystemState.Current.EntityManager;

        public static QueryEnumerable<T1> Query<T1>() where T1 : struct, IQueryTypeParameter => new(Manager);

        public static IEnumerable<(T1, T2)> Query<T1, T2>() where T1 : struct, IQueryTypeParameter where T2 : struct, IQueryTypeParameter
        {
            var manager = Manager;
            return manager.Matching(new[] { ComponentOf<T1>(), ComponentOf<T2>() }).Select(e => (Ref<T1>(manager, e), Ref<T2>(manager, e)));
        }

        public static T GetSingleton<T>() where T : struct => Manager.GetComponentData<T>(GetSingletonEntity<T>());
        public static Entity GetSingletonEntity<T>() => Manager.CreateEntityQuery(typeof(T)).GetSingletonEntity();

        // RefRW<T> or RefRO<T> of the stored component T.
        internal static Type ComponentOf<TRef>() => typeof(TRef).GetGenericArguments()[0];
        internal static TRef Ref<TRef>(EntityManager manager, Entity e) =>
            (TRef)Activator.CreateInstance(typeof(TRef), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { manager.Stored(e, ComponentOf<TRef>()) }, null);
    }

    public class SystemState
    {
        // The system being created or updated: SystemAPI and scheduled jobs work on its world.
        internal static SystemState Current;

        readonly World world;
        readonly List<EntityQuery> required = new();

        internal SystemState(World world) => this.world = world;

        public EntityManager EntityManager => world.EntityManager;
        public World WorldUnmanaged => world;
        public JobHandle Dependency { get; set; }

        public EntityQuery GetEntityQuery(params ComponentType[] types) => EntityManager.CreateEntityQuery(types);
        /// <summary>
        /// isReadOnly is ignored, so writes through the lookup go unchecked, where Unity's safety
        /// checks forbid writing through a read-only lookup.
        /// </summary>
        public ComponentLookup<T> GetComponentLookup<T>(bool isReadOnly = false) where T : struct => new(EntityManager);
        public void RequireForUpdate(EntityQuery query) => required.Add(query);
        public void RequireForUpdate<T>() => RequireForUpdate(GetEntityQuery(typeof(T)));

        internal bool ShouldRun => required.All(q => !q.IsEmptyIgnoreFilter);
    }

    public interface ISystem
    {
        void OnCreate(ref SystemState state) { }
        void OnUpdate(ref SystemState state) { }
        void OnDestroy(ref SystemState state) { }
    }

    public abstract class SystemBase
    {
        SystemState state;

        public EntityManager EntityManager => state.EntityManager;
        protected SystemState CheckedStateRef => state;
        internal virtual Type SystemType => GetType();

        protected EntityQuery GetEntityQuery(params ComponentType[] types) => state.GetEntityQuery(types);
        protected void RequireForUpdate(EntityQuery query) => state.RequireForUpdate(query);

        protected virtual void OnCreate() { }
        protected abstract void OnUpdate();
        protected virtual void OnDestroy() { }

        internal void Create(World world)
        {
            state = new SystemState(world);
            Run(OnCreate);
        }

        internal void Update()
        {
            if (state.ShouldRun) Run(OnUpdate);
        }

        internal void Destroy() => Run(OnDestroy);

        void Run(Action step)
        {
            var outer = SystemState.Current;
            SystemState.Current = state;
            try { step(); }
            finally { SystemState.Current = outer; }
        }
    }

    // Runs an ISystem struct like the other systems; the boxed struct keeps its fields between updates.
    sealed class UnmanagedSystem : SystemBase
    {
        readonly ISystem system;
        internal UnmanagedSystem(ISystem system) => this.system = system;
        internal override Type SystemType => system.GetType();

        protected override void OnCreate() { var s = CheckedStateRef; system.OnCreate(ref s); }
        protected override void OnUpdate() { var s = CheckedStateRef; system.OnUpdate(ref s); }
        protected override void OnDestroy() { var s = CheckedStateRef; system.OnDestroy(ref s); }
    }

    public abstract class ComponentSystemGroup : SystemBase
    {
        internal List<SystemBase> Systems = new();

        protected override void OnUpdate()
        {
            foreach (var system in Systems) system.Update();
        }
    }

    public class InitializationSystemGroup : ComponentSystemGroup { }
    public class SimulationSystemGroup : ComponentSystemGroup { }
    public class PresentationSystemGroup : ComponentSystemGroup { }

    // Named by the physics registry; only typeof reads them.
    public class FixedStepSimulationSystemGroup { }
    public class BeginFixedStepSimulationEntityCommandBufferSystem { }
    public class TypeRegistry { }

    [UpdateInGroup(typeof(SimulationSystemGroup), OrderLast = true)]
    public class EndSimulationEntityCommandBufferSystem : SystemBase
    {
        public struct Singleton : IComponentData
        {
            internal List<EntityCommandBuffer> pending;

            public EntityCommandBuffer CreateCommandBuffer(World world)
            {
                var buffer = new EntityCommandBuffer(Allocator.TempJob);
                pending.Add(buffer);
                return buffer;
            }
        }

        readonly List<EntityCommandBuffer> pending = new();

        protected override void OnCreate() => EntityManager.AddComponentData(EntityManager.CreateEntity(), new Singleton { pending = pending });

        protected override void OnUpdate()
        {
            foreach (var buffer in pending) buffer.Playback(EntityManager);
            pending.Clear();
        }
    }

    public struct TimeData
    {
        public double ElapsedTime;
        public float DeltaTime;
    }

    public class World : IDisposable
    {
        readonly ComponentSystemGroup[] roots = { new InitializationSystemGroup(), new SimulationSystemGroup(), new PresentationSystemGroup() };

        public World(string name)
        {
            Name = name;
            foreach (var group in roots) group.Create(this);
            CreateSystem(typeof(EndSimulationEntityCommandBufferSystem));
        }

        public string Name { get; }
        public EntityManager EntityManager { get; } = new();
        public TimeData Time { get; private set; }

        // Creates every system of the assembly, each in the group its [UpdateInGroup] names (else the
        // simulation group), OrderLast ones at the end.
        public void CreateSystems(Assembly assembly)
        {
            // Creation follows the full type name only; CreateAfter and CreateBefore are never
            // read, while Unity orders creation by them.
            foreach (var type in assembly.GetTypes().Where(t => !t.IsAbstract && (t.IsSubclassOf(typeof(SystemBase)) || t.IsValueType && typeof(ISystem).IsAssignableFrom(t))).OrderBy(t => t.FullName))
                CreateSystem(type);
        }

        void CreateSystem(Type type)
        {
            var system = type.IsValueType ? new UnmanagedSystem((ISystem)Activator.CreateInstance(type)) : (SystemBase)Activator.CreateInstance(type);
            var group = roots.First(g => g.GetType() == (Placement(system)?.GroupType ?? typeof(SimulationSystemGroup)));
            group.Systems.Add(system);
            // Only OrderLast affects the order here, and the stable sort otherwise keeps insertion
            // order. OrderFirst, UpdateBefore and UpdateAfter are never read, while Unity sorts
            // each group by all of them.
            group.Systems = group.Systems.OrderBy(s => Placement(s)?.OrderLast == true).ToList();
            system.Create(this);
        }

        static UpdateInGroupAttribute Placement(SystemBase system) => system.SystemType.GetCustomAttribute<UpdateInGroupAttribute>();

        public T GetExistingSystemManaged<T>() where T : SystemBase => (T)roots.SelectMany(g => g.Systems).FirstOrDefault(s => s is T);

        // Advances the time, runs the initialization, simulation and presentation groups, then the visual
        // effects play the frame's events.
        public void Update(float deltaTime)
        {
            Time = new TimeData { ElapsedTime = Time.ElapsedTime + deltaTime, DeltaTime = deltaTime };
            foreach (var group in roots) group.Update();
            UnityEngine.VFX.VisualEffect.UpdateAll();
        }

        public void Dispose()
        {
            // Only runs the systems' OnDestroy; entities and components stay in the EntityManager,
            // where Unity's Dispose frees them.
            foreach (var system in roots.SelectMany(g => g.Systems)) system.Destroy();
        }
    }

    public struct EntityCommandBuffer
    {
        // Each command gets the manager and the map from the entities Instantiate promised to the real ones.
        readonly List<Action<EntityManager, Dictionary<Entity, Entity>>> commands;

        public EntityCommandBuffer(Allocator allocator) => commands = new();

        public Entity Instantiate(Entity prefab)
        {
            var promised = new Entity(-1 - commands.Count, 0);
            commands.Add((m, created) => created[promised] = m.Instantiate(prefab));
            return promised;
        }

        public void SetComponent<T>(Entity e, T value) where T : struct => commands.Add((m, created) => m.SetComponentData(Real(created, e), value));
        public void DestroyEntity(Entity e) => commands.Add((m, created) => m.DestroyEntity(Real(created, e)));

        static Entity Real(Dictionary<Entity, Entity> created, Entity e) => created.TryGetValue(e, out var real) ? real : e;

        public void Playback(EntityManager manager)
        {
            var created = new Dictionary<Entity, Entity>();
            foreach (var command in commands) command(manager, created);
        }

        public void Dispose() { }

        public ParallelWriter AsParallelWriter() => new(this);

        public struct ParallelWriter
        {
            readonly EntityCommandBuffer buffer;
            internal ParallelWriter(EntityCommandBuffer buffer) => this.buffer = buffer;

            // Jobs run one at a time here, so commands are already in a fixed order.
            public void DestroyEntity(int sortKey, Entity e) => buffer.DestroyEntity(e);
        }
    }

    public interface IJobEntity { }

    [AttributeUsage(AttributeTargets.Struct, AllowMultiple = true)]
    public class WithAllAttribute(params Type[] types) : Attribute
    {
        public Type[] Types { get; } = types;
    }

    public class EntityIndexInQueryAttribute : Attribute { }

    public static class JobEntityExtensions
    {
        // Stands in for the generated scheduling code: runs Execute at once on every entity that has the
        // components of its parameters and of the job's [WithAll], and writes ref parameters back.
        public static JobHandle ScheduleParallel<T>(this T job, JobHandle dependsOn) where T : struct, IJobEntity
        {
            var manager = SystemState.Current.EntityManager;
            var execute = typeof(T).GetMethod("Execute");
            var parameters = execute.GetParameters();
            var types = parameters.Select(p => p.ParameterType.IsByRef ? p.ParameterType.GetElementType() : p.ParameterType).ToArray();
            var all = types.Where(typeof(IComponentData).IsAssignableFrom)
                .Concat(typeof(T).GetCustomAttributes<WithAllAttribute>().SelectMany(a => a.Types)).ToList();
            object boxed = job;
            var found = manager.Matching(all);
            for (int index = 0; index < found.Count; index++)
            {
                var e = found[index];
                var args = types.Select((t, i) => t == typeof(Entity) ? e
                    : parameters[i].IsDefined(typeof(EntityIndexInQueryAttribute)) ? index
                    : manager.Stored(e, t).Value).ToArray();
                execute.Invoke(boxed, BindingFlags.DoNotWrapExceptions, null, args, null);
                for (int i = 0; i < args.Length; i++)
                    if (parameters[i].ParameterType.IsByRef && !parameters[i].IsIn && types[i] != typeof(Entity))
                        manager.Stored(e, types[i]).Value = args[i];
            }
            return dependsOn;
        }
    }

    public abstract class Baker<TAuthoring> : IBaker where TAuthoring : Component
    {
        EntityManager manager;
        Entity entity;
        Transform transform;

        public abstract void Bake(TAuthoring authoring);

        void IBaker.Bake(Component authoring, EntityManager manager, Entity entity)
        {
            this.manager = manager;
            this.entity = entity;
            transform = authoring.transform;
            Bake((TAuthoring)authoring);
        }

        // The GameObject's entity; unless the flags are None it gets the Transform's pose.
        public Entity GetEntity(TransformUsageFlags flags)
        {
            if (flags != TransformUsageFlags.None && !manager.HasComponent<LocalTransform>(entity))
            {
                manager.AddComponentData(entity, new LocalTransform { Position = transform.position, Rotation = transform.rotation, Scale = 1f });
                manager.AddComponentData(entity, new LocalToWorld { Position = transform.position, Rotation = transform.rotation });
            }
            return entity;
        }

        // Baking runs once here, so there is no later change to bake again for.
        public T DependsOn<T>(T dependency) where T : UnityEngine.Object => dependency;

        public void AddComponent<T>(Entity e) where T : struct, IComponentData => manager.AddComponent<T>(e);
        public void AddComponent<T>(Entity e, T component) where T : struct, IComponentData => manager.AddComponentData(e, component);
    }

    internal interface IBaker
    {
        void Bake(Component authoring, EntityManager manager, Entity entity);
    }

    public static class BakingUtility
    {
        // Stands in for the editor's baking: one entity per GameObject, whose authoring components are
        // baked by the Baker<T> classes of their assembly. Returns the entities in the given order.
        public static Entity[] BakeGameObjects(World world, params GameObject[] gameObjects)
        {
            var manager = world.EntityManager;
            return gameObjects.Select(go =>
            {
                var e = manager.CreateEntity();
                foreach (var authoring in go.GetComponents<MonoBehaviour>())
                {
                    var bakerBase = typeof(Baker<>).MakeGenericType(authoring.GetType());
                    foreach (var bakerType in authoring.GetType().Assembly.GetTypes().Where(t => t.BaseType == bakerBase))
                        ((IBaker)Activator.CreateInstance(bakerType, true)).Bake(authoring, manager, e);
                }
                return e;
            }).ToArray();
        }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class UpdateInGroupAttribute(Type groupType) : Attribute
    {
        public Type GroupType { get; } = groupType;
        public bool OrderFirst { get; set; }
        public bool OrderLast { get; set; }
    }

    public class UpdateAfterAttribute(Type systemType) : Attribute { public Type SystemType { get; } = systemType; }
    public class UpdateBeforeAttribute(Type systemType) : Attribute { public Type SystemType { get; } = systemType; }
    public class CreateAfterAttribute(Type systemType) : Attribute { public Type SystemType { get; } = systemType; }
    public class CreateBeforeAttribute(Type systemType) : Attribute { public Type SystemType { get; } = systemType; }
    /// <summary>
    /// Nothing here reads it, so a marked system still updates when its queries match nothing;
    /// Unity skips such an update.
    /// </summary>
    public class RequireMatchingQueriesForUpdateAttribute : Attribute { }
}

namespace Unity.Entities.LowLevel.Unsafe
{
    // Only the namespace is imported (EntityMoverSystem).
    internal static class NamespaceMarker { }
}

namespace Unity.Transforms
{
    using Unity.Entities;

    public struct LocalTransform : IComponentData
    {
        public float3 Position;
        public quaternion Rotation;
        public float Scale;
    }

    // The engine derives it from a matrix; here it holds the pose the game reads.
    public struct LocalToWorld : IComponentData
    {
        public float3 Position;
        public quaternion Rotation;
    }

    public struct Parent : IComponentData
    {
        public Entity Value;
    }

    // Named by the physics registry; only typeof reads them.
    public class TransformSystemGroup { }
    public class LocalToWorldSystem { }
}
