using UnityEngine;

/// <summary>
/// A level object that breaks in play: a Breakable one on a hit harder than breakForce, a
/// TimeBreakable one breakTime seconds after the bike first touches it. Broken objects are only
/// set inactive; Level.RebuildLevel brings them back. LevelObjectSettings switches this component
/// on for the breakable types.
/// </summary>
public class Breakable : MonoBehaviour
{
    public Material breakableMaterial;
    public Material timeBreakableMaterial;
    public float breakForce = 10;
    public float breakTime = 1;
    public LayerMask layerMask;
    private bool timeBreakable;
    private float touchedTime = -1;

    public Material SetBreakableType(bool timeBreakable)
    {
        this.timeBreakable = timeBreakable;
        return timeBreakable ? timeBreakableMaterial : breakableMaterial;
    }

    public Material SwitchBreakableType()
    {
        return SetBreakableType(GetComponent<LevelObjectSettings>().type == Level.ObjectType.TimeBreakable);
    }

    bool InPlay()
    {
        if (InGameController.Instance.gameState == InGameController.GameState.Game)
        {
            return !InGameController.Instance.freezed;
        }
        return LevelEditor.Instance.testingGravity;
    }

    void OnCollisionEnter(Collision col)
    {
        // Collision messages reach disabled components too.
        if (!enabled || !InPlay())
            return;

        if (timeBreakable)
        {
            if (touchedTime < 0 && (layerMask.value & 1 << col.gameObject.layer) > 0)
            {
                touchedTime = 0;
            }
        }
        else if (col.impulse.magnitude > breakForce)
        {
            Break();
        }
    }

    void Update()
    {
        // The countdown waits while play is frozen or paused.
        if (touchedTime < 0 || !InPlay())
            return;

        touchedTime += Time.deltaTime;
        if (touchedTime >= breakTime)
        {
            Break();
        }
    }

    void Break()
    {
        touchedTime = -1;
        gameObject.SetActive(false);
    }

    void ResetBreak()
    {
        touchedTime = -1;
    }

    void OnEnable()
    {
        if (!enabled)
            return;

        EventManager.StartListening("ResetObjects", ResetBreak);
    }

    void OnDisable()
    {
        touchedTime = -1;
        EventManager.StopListening("ResetObjects", ResetBreak);
    }
}
