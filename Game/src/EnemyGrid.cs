/*
 * The x–z plane is split into square cells, and entities are grouped by cell in a shared static
 * multimap. Init must run before use.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;

public static class EnemyGrid
{
    public static NativeParallelMultiHashMap<int2, Entity> Cells;

    public static float2 CellSize = new float2(20f, 20f);

    public static int2 GetCellIndex(float3 position)
    {
        // Floor maps negative coordinates down, so x = -5 with cell size 20 gives cell -1, not 0.
        int x = (int)math.floor(position.x / CellSize.x);
        int z = (int)math.floor(position.z / CellSize.y);
        return new int2(x, z);
    }

    public static void Init(int estimatedCapacity, Allocator allocator)
    {
        if (Cells.IsCreated) Cells.Dispose();
        Cells = new NativeParallelMultiHashMap<int2, Entity>(estimatedCapacity, allocator);
    }

    public static void Dispose()
    {
        if (Cells.IsCreated) Cells.Dispose();
    }
}
