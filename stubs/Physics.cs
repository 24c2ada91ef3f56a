// Stand-in for the Unity engine (Unity.Physics), not the engine: the systems and groups the generated
// registry names. Only typeof reads them.
namespace Unity.Physics.GraphicsIntegration
{
    /// <summary>
    /// Empty here; in Unity Physics these name systems and groups that do work each physics step.
    /// </summary>
    public class BufferInterpolatedRigidBodiesMotion { }
    public class CopyPhysicsVelocityToSmoothing { }
    public class RecordMostRecentFixedTime { }
    public class SmoothRigidBodiesGraphicalMotion { }
}

namespace Unity.Physics.Systems
{
    public class PhysicsSystemGroup { }
    public class PhysicsInitializeGroup { }
    public class PhysicsInitializeGroupInternal { }
    public class PhysicsBuildWorldGroup { }
    public class PhysicsSimulationGroup { }
    public class PhysicsCreateBodyPairsGroup { }
    public class PhysicsCreateContactsGroup { }
    public class PhysicsCreateJacobiansGroup { }
    public class PhysicsSolveAndIntegrateGroup { }
    public class BeforePhysicsSystemGroup { }
    public class AfterPhysicsSystemGroup { }
    public class BuildPhysicsWorld { }
    public class BuildPhysicsWorldDependencyResolver { }
    public class ExportPhysicsWorld { }
    public class InjectTemporalCoherenceDataSystem { }
    public class InjectTemporalCoherenceDataLastResortSystem { }
    public class InvalidatedTemporalCoherenceCleanupSystem { }
    public class IntegrityCheckSystem { }
    public class DummySimulationSystem { }
    public class ColliderBlobCleanupSystem { }
    public class EnsureUniqueColliderSystem { }
    public class SyncCustomPhysicsProxySystem { }
    public class PhysicsSimulationPickerSystem { }
    public class BroadphaseSystem { }
    public class NarrowphaseSystem { }
    public class CreateJacobiansSystem { }
    public class SolveAndIntegrateSystem { }
}
