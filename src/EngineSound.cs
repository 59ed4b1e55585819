using UnityEngine;

/// <summary>
/// Drives the engine's AudioSource from BikeMotor's values: pitch from RPMvalue, volume from
/// RPMvalue too, or on the bicycle from the pedalling (acceleration).
/// </summary>
public class EngineSound : MonoBehaviour
{
    public float RPMvalue;
    public float acceleration;
    public bool bicycle;
    public float minPitch = 0.5f;
    public float maxPitch = 2f;
    public float minVolume = 0.2f;
    public float maxVolume = 1f;
    private AudioSource audioSource;

    void Awake()
    {
        audioSource = GetComponent<AudioSource>();
    }

    void Update()
    {
        float rpm = Mathf.Clamp01(Mathf.Abs(RPMvalue));
        audioSource.pitch = Mathf.Lerp(minPitch, maxPitch, rpm);
        audioSource.volume = Mathf.Lerp(minVolume, maxVolume, bicycle ? Mathf.Abs(acceleration) : rpm);
    }
}
