/*
 * Destroys its GameObject once `time` seconds of frame time have passed, counting down in a
 * coroutine that stores the remaining seconds in timeLeft each frame. EventManager events drive
 * it: "Freeze" pauses any ParticleSystem and stops the countdown, "Unfreeze" resumes both from
 * timeLeft, and "RebuildLevel" destroys the object at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class DestroyInTime : MonoBehaviour {
    public float time;
    float timeLeft;
    IEnumerator destroyCoroutine;

    private void Start()
    {
        destroyCoroutine = Destroy(time);
        StartCoroutine(destroyCoroutine);
    }

    /// <summary>
    /// The parameter hides the field, so only a local copy counts down and the inspector value of
    /// time stays as set.
    /// </summary>
    IEnumerator Destroy(float time)
    {
        while (time > 0f)
        {
            time -= Time.deltaTime;
            timeLeft = time;
            yield return null;
        }
        yield return new WaitForEndOfFrame();
        Destroy(gameObject);
    }

    void DestroyEmmediately()
    {
        Destroy(gameObject);
    }

    private void OnEnable()
    {
        if (!this.enabled)
            return;

        EventManager.StartListening("RebuildLevel", DestroyEmmediately);
        EventManager.StartListening("Freeze", Freeze);
        EventManager.StartListening("Unfreeze", Unfreeze);
    }
    private void OnDisable()
    {
        EventManager.StopListening("RebuildLevel", DestroyEmmediately);
        EventManager.StopListening("Freeze", Freeze);
        EventManager.StopListening("Unfreeze", Unfreeze); 
    }

    public void Freeze()
    {
        ParticleSystem possibleParticle = GetComponent<ParticleSystem>();
        if (possibleParticle != null)
        {
            possibleParticle.Pause();
        }
        if (destroyCoroutine != null)
        {
            StopCoroutine(destroyCoroutine);
        }
    }

    public void Unfreeze()
    {
        ParticleSystem possibleParticle = GetComponent<ParticleSystem>();
        if (possibleParticle != null)
        {
            possibleParticle.Play();
        }
        // Resuming from timeLeft leaves the frozen time uncounted.
        destroyCoroutine = Destroy(timeLeft);
        StartCoroutine(destroyCoroutine);
    }
}
