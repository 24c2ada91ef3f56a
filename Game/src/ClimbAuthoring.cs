/*
 * Adds the Climb tag to the baked entity unless markAsClimb is cleared.
 */
using Unity.Entities;
using UnityEngine;

public class ClimbAuthoring : MonoBehaviour
{
    [SerializeField] private bool markAsClimb = true;

    class Baker : Baker<ClimbAuthoring>
    {
        public override void Bake(ClimbAuthoring a)
        {
            // If false, this baker adds nothing.
            if (!a.markAsClimb) return;
            var e = GetEntity(TransformUsageFlags.None);
            AddComponent<Climb>(e);          // Tag
        }
    }
}
