/*
 * Returns the scheduling and creation attributes for a fixed set of physics systems and system
 * groups, keyed by their runtime Type. GetSystemAttributes tests the given type against one typeof
 * comparison after another and returns a fresh array on the first match. The arrays together
 * describe a nested update order: PhysicsSystemGroup runs inside FixedStepSimulationSystemGroup,
 * and its children run as BeforePhysics, Initialize, Simulation, Export, then AfterPhysics. No
 * state is shared between calls, and a type with no branch ends in an ArgumentException.
 */
namespace Unity.Entities.CodeGeneratedRegistry
{
    /// <summary>
    /// Preserve keeps Unity's managed code stripping from removing this class, even when nothing
    /// else refers to it directly.
    /// </summary>
    [UnityEngine.Scripting.Preserve]
    public class AssemblyTypeRegistry
    {
        public static readonly TypeRegistry TypeRegistry;
        /// <summary>
        /// Each branch builds a new array, so callers get their own copy to change. Most arrays
        /// contain null elements, and the index of a given attribute varies by type
        /// (BuildPhysicsWorld has its group at index 1, not 0), so anything that reads these arrays
        /// must skip nulls and match on attribute type rather than position. The order of the
        /// branches does not affect the result, because each compares against a distinct Type.
        /// </summary>
        public static System.Attribute[] GetSystemAttributes(System.Type systemType) 
        {
            // Only this branch and the ones for InjectTemporalCoherenceDataSystem,
            // InjectTemporalCoherenceDataLastResortSystem,
            // InvalidatedTemporalCoherenceCleanupSystem, ColliderBlobCleanupSystem and
            // EnsureUniqueColliderSystem include RequireMatchingQueriesForUpdateAttribute. These
            // systems are the ones that declare they should update only when their entity queries
            // match.
            if (systemType == typeof(Unity.Physics.GraphicsIntegration.BufferInterpolatedRigidBodiesMotion))
                return new System.Attribute[] {new RequireMatchingQueriesForUpdateAttribute(), new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsSystemGroup)), new UpdateAfterAttribute(typeof(Unity.Physics.Systems.PhysicsInitializeGroup)), new UpdateBeforeAttribute(typeof(Unity.Physics.Systems.ExportPhysicsWorld)), null, null};
            // OrderLast puts the velocity copy after every other direct child of
            // PhysicsSystemGroup, including AfterPhysicsSystemGroup.
            if (systemType == typeof(Unity.Physics.GraphicsIntegration.CopyPhysicsVelocityToSmoothing))
                return new System.Attribute[] {new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsSystemGroup)) {OrderLast = true}, null};
            if (systemType == typeof(Unity.Physics.GraphicsIntegration.RecordMostRecentFixedTime))
                return new System.Attribute[] {new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsSystemGroup)), new UpdateAfterAttribute(typeof(Unity.Physics.Systems.PhysicsInitializeGroup)), new UpdateBeforeAttribute(typeof(Unity.Physics.Systems.ExportPhysicsWorld)), null, null};
            // This is the one graphics integration system placed outside the physics groups. It
            // runs in TransformSystemGroup ahead of LocalToWorldSystem, so smoothed transforms are
            // in place before world matrices are computed.
            if (systemType == typeof(Unity.Physics.GraphicsIntegration.SmoothRigidBodiesGraphicalMotion))
                return new System.Attribute[] {new UpdateInGroupAttribute(typeof(Unity.Transforms.TransformSystemGroup)), new UpdateBeforeAttribute(typeof(Unity.Transforms.LocalToWorldSystem)), null, null};
            if (systemType == typeof(Unity.Physics.Systems.PhysicsInitializeGroupInternal))
                return new System.Attribute[] {new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsInitializeGroup)) {OrderLast = true}};
            // Inside PhysicsInitializeGroupInternal, OrderFirst on this resolver and OrderLast on
            // PhysicsBuildWorldGroup fix their relative order. The explicit UpdateAfter on the
            // group states the same thing. CreateAfter makes BuildPhysicsWorld exist before the
            // resolver is created.
            if (systemType == typeof(Unity.Physics.Systems.BuildPhysicsWorldDependencyResolver))
                return new System.Attribute[] {new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsInitializeGroupInternal)) {OrderFirst = true}, new CreateAfterAttribute(typeof(Unity.Physics.Systems.BuildPhysicsWorld)), null, null};
            if (systemType == typeof(Unity.Physics.Systems.PhysicsBuildWorldGroup))
                return new System.Attribute[] {new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsInitializeGroupInternal)) {OrderLast = true}, new UpdateAfterAttribute(typeof(Unity.Physics.Systems.BuildPhysicsWorldDependencyResolver))};
            if (systemType == typeof(Unity.Physics.Systems.BuildPhysicsWorld))
                return new System.Attribute[] {null, new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsBuildWorldGroup)), null};
            // Unlike the other temporal coherence systems, this one sits outside
            // PhysicsSystemGroup. It runs first in FixedStepSimulationSystemGroup and ahead of the
            // begin-step entity command buffer system.
            if (systemType == typeof(Unity.Physics.Systems.InjectTemporalCoherenceDataSystem))
                return new System.Attribute[] {new RequireMatchingQueriesForUpdateAttribute(), new UpdateInGroupAttribute(typeof(FixedStepSimulationSystemGroup)) {OrderFirst = true}, new UpdateBeforeAttribute(typeof(BeginFixedStepSimulationEntityCommandBufferSystem)), null};
            // The last-resort variant runs in PhysicsBuildWorldGroup, but before
            // BuildPhysicsWorld.
            if (systemType == typeof(Unity.Physics.Systems.InjectTemporalCoherenceDataLastResortSystem))
                return new System.Attribute[] {new RequireMatchingQueriesForUpdateAttribute(), new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsBuildWorldGroup)), new UpdateBeforeAttribute(typeof(Unity.Physics.Systems.BuildPhysicsWorld)), null};
            if (systemType == typeof(Unity.Physics.Systems.InvalidatedTemporalCoherenceCleanupSystem))
                return new System.Attribute[] {new RequireMatchingQueriesForUpdateAttribute(), new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsBuildWorldGroup)), null};
            // OrderLast puts the integrity check after BuildPhysicsWorld and the temporal
            // coherence systems within PhysicsBuildWorldGroup.
            if (systemType == typeof(Unity.Physics.Systems.IntegrityCheckSystem))
                return new System.Attribute[] {null, new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsBuildWorldGroup)) {OrderLast = true}, new CreateAfterAttribute(typeof(Unity.Physics.Systems.BuildPhysicsWorld)), null};
            if (systemType == typeof(Unity.Physics.Systems.DummySimulationSystem))
                return new System.Attribute[] {new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsSimulationGroup)), null};
            if (systemType == typeof(Unity.Physics.Systems.ColliderBlobCleanupSystem))
                return new System.Attribute[] {new RequireMatchingQueriesForUpdateAttribute(), new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsSystemGroup)), null};
            if (systemType == typeof(Unity.Physics.Systems.EnsureUniqueColliderSystem))
                return new System.Attribute[] {new RequireMatchingQueriesForUpdateAttribute(), new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.BeforePhysicsSystemGroup)) {OrderFirst = true}, null};
            // Export follows the simulation group. Together with the lines for
            // PhysicsInitializeGroup and PhysicsSimulationGroup, this forms the chain Initialize,
            // then Simulation, then Export inside PhysicsSystemGroup.
            if (systemType == typeof(Unity.Physics.Systems.ExportPhysicsWorld))
                return new System.Attribute[] {new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsSystemGroup)), new UpdateAfterAttribute(typeof(Unity.Physics.Systems.PhysicsSimulationGroup)), new CreateAfterAttribute(typeof(Unity.Physics.Systems.BuildPhysicsWorld)), null, null};
            // This is the root of the physics hierarchy. The other physics groups nest beneath it,
            // directly or through intermediate groups.
            if (systemType == typeof(Unity.Physics.Systems.PhysicsSystemGroup))
                return new System.Attribute[] {new UpdateInGroupAttribute(typeof(FixedStepSimulationSystemGroup))};
            if (systemType == typeof(Unity.Physics.Systems.PhysicsInitializeGroup))
                return new System.Attribute[] {new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsSystemGroup)), new UpdateBeforeAttribute(typeof(Unity.Physics.Systems.PhysicsSimulationGroup))};
            if (systemType == typeof(Unity.Physics.Systems.PhysicsSimulationGroup))
                return new System.Attribute[] {new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsSystemGroup)), new UpdateAfterAttribute(typeof(Unity.Physics.Systems.PhysicsInitializeGroup)), new UpdateBeforeAttribute(typeof(Unity.Physics.Systems.ExportPhysicsWorld))};
            // The four stage groups inside PhysicsSimulationGroup are each ordered relative to
            // their neighbours: body pairs, then contacts, then Jacobians, then solve and
            // integrate. The constraints are redundant on both sides, so removing one still leaves
            // the order in place.
            if (systemType == typeof(Unity.Physics.Systems.PhysicsCreateBodyPairsGroup))
                return new System.Attribute[] {new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsSimulationGroup)), new UpdateBeforeAttribute(typeof(Unity.Physics.Systems.PhysicsCreateContactsGroup))};
            if (systemType == typeof(Unity.Physics.Systems.PhysicsCreateContactsGroup))
                return new System.Attribute[] {new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsSimulationGroup)), new UpdateAfterAttribute(typeof(Unity.Physics.Systems.PhysicsCreateBodyPairsGroup)), new UpdateBeforeAttribute(typeof(Unity.Physics.Systems.PhysicsCreateJacobiansGroup))};
            if (systemType == typeof(Unity.Physics.Systems.PhysicsCreateJacobiansGroup))
                return new System.Attribute[] {new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsSimulationGroup)), new UpdateAfterAttribute(typeof(Unity.Physics.Systems.PhysicsCreateContactsGroup)), new UpdateBeforeAttribute(typeof(Unity.Physics.Systems.PhysicsSolveAndIntegrateGroup))};
            if (systemType == typeof(Unity.Physics.Systems.PhysicsSolveAndIntegrateGroup))
                return new System.Attribute[] {new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsSimulationGroup)), new UpdateAfterAttribute(typeof(Unity.Physics.Systems.PhysicsCreateJacobiansGroup))};
            // BeforePhysicsSystemGroup precedes Initialize, and AfterPhysicsSystemGroup follows
            // Export. This brackets the core physics pipeline at both ends.
            if (systemType == typeof(Unity.Physics.Systems.BeforePhysicsSystemGroup))
                return new System.Attribute[] {new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsSystemGroup)), new UpdateBeforeAttribute(typeof(Unity.Physics.Systems.PhysicsInitializeGroup))};
            if (systemType == typeof(Unity.Physics.Systems.AfterPhysicsSystemGroup))
                return new System.Attribute[] {new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsSystemGroup)), new UpdateAfterAttribute(typeof(Unity.Physics.Systems.ExportPhysicsWorld))};
            // SyncCustomPhysicsProxySystem has the same constraints as BeforePhysicsSystemGroup,
            // but it is a sibling of that group and not a child. Their relative order is therefore
            // not fixed here.
            if (systemType == typeof(Unity.Physics.Systems.SyncCustomPhysicsProxySystem))
                return new System.Attribute[] {new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsSystemGroup)), new UpdateBeforeAttribute(typeof(Unity.Physics.Systems.PhysicsInitializeGroup)), null, null};
            // This has the longest array, nine elements with nulls at both ends. OrderFirst puts
            // the picker ahead of the stage groups within PhysicsSimulationGroup. Its CreateBefore
            // entries make it exist before the initialize group, the four stage groups and
            // BroadphaseSystem, each of which is created after it.
            if (systemType == typeof(Unity.Physics.Systems.PhysicsSimulationPickerSystem))
                return new System.Attribute[] {null, new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsSimulationGroup)) {OrderFirst = true}, new CreateBeforeAttribute(typeof(Unity.Physics.Systems.PhysicsInitializeGroup)), new CreateBeforeAttribute(typeof(Unity.Physics.Systems.PhysicsCreateBodyPairsGroup)), new CreateBeforeAttribute(typeof(Unity.Physics.Systems.PhysicsCreateContactsGroup)), new CreateBeforeAttribute(typeof(Unity.Physics.Systems.PhysicsCreateJacobiansGroup)), new CreateBeforeAttribute(typeof(Unity.Physics.Systems.PhysicsSolveAndIntegrateGroup)), new CreateBeforeAttribute(typeof(Unity.Physics.Systems.BroadphaseSystem)), null};
            // Each stage system belongs to its matching stage group and is created after
            // PhysicsInitializeGroup. Its update order therefore comes from the group chain, not
            // from constraints on the system itself.
            if (systemType == typeof(Unity.Physics.Systems.BroadphaseSystem))
                return new System.Attribute[] {null, new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsCreateBodyPairsGroup)), new CreateAfterAttribute(typeof(Unity.Physics.Systems.PhysicsInitializeGroup)), null};
            if (systemType == typeof(Unity.Physics.Systems.NarrowphaseSystem))
                return new System.Attribute[] {null, new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsCreateContactsGroup)), new CreateAfterAttribute(typeof(Unity.Physics.Systems.PhysicsInitializeGroup)), null};
            if (systemType == typeof(Unity.Physics.Systems.CreateJacobiansSystem))
                return new System.Attribute[] {null, new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsCreateJacobiansGroup)), new CreateAfterAttribute(typeof(Unity.Physics.Systems.PhysicsInitializeGroup)), null};
            if (systemType == typeof(Unity.Physics.Systems.SolveAndIntegrateSystem))
                return new System.Attribute[] {null, new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsSolveAndIntegrateGroup)), new CreateAfterAttribute(typeof(Unity.Physics.Systems.PhysicsInitializeGroup)), null};
            // A system type with no branch above reaches this throw. Adding a system to the
            // physics pipeline therefore needs a new branch here.
            throw new System.ArgumentException("FATAL: GetSystemAttributes asked to create an unknown Type.");
        }
    }
}
