/*
 * Checks EnemyGrid's static cell lookup and its storage lifecycle, then the code-generated
 * registry's attribute list for one physics system. The registry is expected to throw on types it
 * doesn't hold.
 */
using System;
using Unity.Collections;
using Unity.Entities;
using Unity.Entities.CodeGeneratedRegistry;
using Unity.Mathematics;
using Unity.Physics.Systems;
using Xunit;

public class GridAndRegistryTests
{
    [Fact]
    public void EnemyGrid_FloorsNegativeCoordinates_InitsAndDisposesCells()
    {
        // x = -5 maps to cell -1, where truncation toward zero would give 0.
        Assert.Equal(new int2(-1, 1), EnemyGrid.GetCellIndex(new float3(-5, 0, 25)));

        EnemyGrid.Init(16, Allocator.Persistent);
        // A second Init without Dispose in between is expected to leave Cells created rather than
        // fail.
        EnemyGrid.Init(16, Allocator.Persistent);
        Assert.True(EnemyGrid.Cells.IsCreated);
        EnemyGrid.Dispose();
        Assert.False(EnemyGrid.Cells.IsCreated);
    }

    [Fact]
    public void PhysicsRegistry_ListsSchedulingAttributes_AndRejectsUnknownTypes()
    {
        var attributes = AssemblyTypeRegistry.GetSystemAttributes(typeof(BuildPhysicsWorldDependencyResolver));

        // Four slots, where slot 2 is null and slot 1 names the system to be created after.
        Assert.Equal(4, attributes.Length);
        var group = Assert.IsType<UpdateInGroupAttribute>(attributes[0]);
        Assert.Equal(typeof(PhysicsInitializeGroupInternal), group.GroupType);
        Assert.True(group.OrderFirst);
        Assert.Equal(typeof(BuildPhysicsWorld), Assert.IsType<CreateAfterAttribute>(attributes[1]).SystemType);
        Assert.Null(attributes[2]);
        // string is not a registered system, so an ArgumentException is expected.
        Assert.Throws<ArgumentException>(() => AssemblyTypeRegistry.GetSystemAttributes(typeof(string)));
    }
}
