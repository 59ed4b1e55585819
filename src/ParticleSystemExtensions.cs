/*
 * Wraps the particle system's emission module so that its rate and on/off state can be read or set
 * in one call.
 */
using UnityEngine;

/// <summary>
/// Reads and writes a particle system's emission module in one call.
/// </summary>
public static class ParticleSystemExtensions
{
    public static float GetEmissionRate(this ParticleSystem particleSystem)
    {
        // This reads only the constant of the rate curve.
        return particleSystem.emission.rateOverTime.constant;
    }

    public static void SetEmissionRate(this ParticleSystem particleSystem, float rate)
    {
        // The emission module is a struct that writes through to the particle system, so setting a
        // property on this local copy takes effect.
        var emission = particleSystem.emission;
        emission.rateOverTime = rate;
    }

    public static bool GetEmission(this ParticleSystem particleSystem)
    {
        return particleSystem.emission.enabled;
    }

    public static void SetEmission(this ParticleSystem particleSystem, bool enabled)
    {
        var emission = particleSystem.emission;
        emission.enabled = enabled;
    }
}
