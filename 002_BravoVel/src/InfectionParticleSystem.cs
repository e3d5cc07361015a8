using UnityEngine;

/// <summary>Particle effect shown where an infection spreads; draws nothing here.</summary>
public class InfectionParticleSystem : MonoBehaviour
{
}
