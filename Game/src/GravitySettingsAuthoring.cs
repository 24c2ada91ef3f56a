/*
 * Copies four Inspector-tuned gravity and ground-contact values unchanged into a GravitySettings
 * component on the baked entity, so ECS code can read them without the MonoBehaviour at runtime.
 */
using Unity.Entities;
using UnityEngine;

public class GravitySettingsAuthoring : MonoBehaviour
{
    [Header("⚙️  Gravitationseinstellungen")]
    [Tooltip("Beschleunigung durch Schwerkraft in m/s².\nStandardwert 9.81 entspricht der Erdgravitation.")]
    [SerializeField] private float acceleration = 9.81f;

    [Tooltip("Maximale Fallgeschwindigkeit in m/s, um unendliche Beschleunigung zu vermeiden.\nWenn Einheiten sehr schnell fallen, wird ihre Geschwindigkeit auf diesen Wert begrenzt.")]
    [SerializeField] private float maxFallSpeed = 60f;

    [Header("🦶 Bodenerkennung")]
    [Tooltip("Maximaler Abstand (in Metern), in dem der Boden als 'berührt' gilt.\nGrößere Werte machen das Aufsetzen toleranter, aber ungenauer.")]
    [SerializeField] private float groundSnap = 0.01f;

    [Tooltip("Vertikaler Versatz vom Pivot-Punkt des Modells bis zu den Füßen.\nBeispiel: Wenn der Pivot in der Mitte des Modells liegt und die Figur 1.8 m groß ist,\nliegt der Fußversatz bei etwa 0.9.")]
    [SerializeField] private float footOffset = 0f;

    /// <summary>
    /// Unity discovers bakers by type during baking, so being private does not stop this one from
    /// running.
    /// </summary>
    private class Baker : Baker<GravitySettingsAuthoring>
    {
        /// <summary>
        /// Values are copied exactly as entered, with no clamping, so a zero or negative
        /// acceleration or maxFallSpeed reaches the component unchanged.
        /// </summary>
        public override void Bake(GravitySettingsAuthoring a)
        {
            // 🔹 Entität holen
            var e = GetEntity(TransformUsageFlags.None);

            // 🔹 Alle Gravitationsparameter in das ECS-Komponentenobjekt schreiben
            AddComponent(e, new GravitySettings
            {
                acceleration = a.acceleration,
                maxFallSpeed = a.maxFallSpeed,
                groundSnap = a.groundSnap,
                footOffset = a.footOffset
            });
        }
    }
}
