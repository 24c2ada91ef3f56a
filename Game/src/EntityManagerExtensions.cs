using Unity.Entities;

public static class EntityManagerExtensions
{
    // False, instead of an exception, when the entity is gone or has no such component object.
    public static bool TryGetComponentObjectSafe<T>(this EntityManager em, Entity entity, out T component) where T : class
    {
        component = em.Exists(entity) && em.HasComponent<T>(entity) ? em.GetComponentObject<T>(entity) : null;
        return component != null;
    }
}
