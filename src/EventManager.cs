using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Simple Event System
/// Refer to InGame/Tricks/BikeTricksController for an example of how to use it
/// </summary>
public class EventManager : MonoBehaviour {

    /// <summary>
    /// One UnityEvent per exact, case-sensitive name; entries stay after their last listener is
    /// removed.
    /// </summary>
    private Dictionary<string, UnityEvent> eventDictionary;

    private static EventManager eventManager;

    /// <summary>
    /// Found lazily in the scene on first use. With none present it logs and returns null, and
    /// StartListening and TriggerEvent then throw a NullReferenceException.
    /// </summary>
    public static EventManager Instance {
        get {
            if (!eventManager) {
                eventManager = FindObjectOfType (typeof (EventManager)) as EventManager;

                if (!eventManager) {
                    Debug.LogError ("There's no EventManager script in this scene!");
                }
                else {
                    // A manager found after the cached one is destroyed starts with its own
                    // dictionary, so earlier registrations are not carried over.
                    eventManager.Init ();
                }
            }

            return eventManager;
        }
    }

    void Init() {
        if (eventDictionary == null) {
            eventDictionary = new Dictionary<string, UnityEvent>();
        }
    }

    /// <summary>
    /// Start monitoring determined event
    /// </summary>
    public static void StartListening(string eventName, UnityAction listner) {
        UnityEvent thisEvent = null;
        if (Instance.eventDictionary.TryGetValue(eventName, out thisEvent)) {
            thisEvent.AddListener(listner);
        }
        else {
            thisEvent = new UnityEvent();
            thisEvent.AddListener(listner);
            Instance.eventDictionary.Add(eventName, thisEvent);
        }
    }

    /// <summary>
    /// Stop listening to the determined event
    /// </summary>
    public static void StopListening(string eventName, UnityAction listner) {
        // Tests the cached field, not Instance, so OnDisable during teardown neither searches the
        // scene nor logs an error once the manager is gone.
        if (eventManager == null)
            return;

        UnityEvent thisEvent = null;
        if (Instance.eventDictionary.TryGetValue(eventName, out thisEvent)) {
            thisEvent.RemoveListener(listner);
        }
    }

    /// <summary>
    /// Sends message to the event's listners, calling their defined functions
    /// </summary>
    public static void TriggerEvent(string eventName) {
        // Names that never had a listener registered do nothing.
        UnityEvent thisEvent = null;
        if (Instance.eventDictionary.TryGetValue(eventName, out thisEvent)) {
            thisEvent.Invoke();
        }
    }
} // class
