/*
 * Bakes this component into an entity with an empty BaseDamageTrigger marker for systems to query.
 */
using Unity.Entities;
using UnityEngine;

/// <summary>
/// Marker-Component für Base-Collider.
/// </summary>
public class BaseDamageTriggerAuthoring : MonoBehaviour
{
    public class Baker : Baker<BaseDamageTriggerAuthoring>
    {
        public override void Bake(BaseDamageTriggerAuthoring authoring)
        {
            // None adds no transform components to the entity.
            Entity e = GetEntity(TransformUsageFlags.None);
            AddComponent(e, new BaseDamageTrigger());
        }
    }
}
