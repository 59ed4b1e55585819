/*
 * Collectible star: a qualifying collider touching its trigger hides the star, spawns particles,
 * shows a pickup message and plays a sound. The star is only counted, through
 * InGameController.GetStar, when a "Checkpoint" event arrives. Returning to a checkpoint restores
 * stars picked since the last save, a game-state toggle restores all of them and clears saved, and
 * a level rebuild does the same only while the editor is active.
 */
using UnityEngine;


public class Star : MonoBehaviour
{
    public LayerMask layerMask;
    public Transform starsParticles;
    public string sound;

    private Collider coll;
    private Renderer rend;
    private ObjectRotate rotateScript;
    public bool saved;

    void Awake()
    {
        coll = GetComponent<Collider>();
        rend = GetComponent<Renderer>();
        rotateScript = GetComponent<ObjectRotate>();
    }

    void OnTriggerStay(Collider col)
    {
        // Pickups are ignored while the editor is open without gravity testing, or while the game
        // is frozen.
        if ((LevelEditor.Instance != null && LevelEditor.Instance.enabled == true && LevelEditor.Instance.testingGravity == false) ||
            (InGameController.Instance.freezed && InGameController.Instance.gameState == InGameController.GameState.Game))
            return;

        // checks if object or colliding with player/bike
        if ((~layerMask.value & (1 << col.gameObject.layer)) > 0 ||
            col.isTrigger ||
            InGameController.Instance.dead)
            return;
        // Disabling the collider stops further trigger calls, so the star is picked up once until
        // a reset re-enables it.
        coll.enabled = false;
        rend.enabled = false;
        rotateScript.enabled = false;

        if (starsParticles != null)
            Instantiate(starsParticles, transform.position, Quaternion.identity);

        InGameController.Instance.PickStarsMessage();

        SoundManager.Instance.PlaySfxAtPosition(sound, transform.position);
    }

    void OnEnable()
    {
        if (!enabled)
            return;

        EventManager.StartListening("ToggleGameState", ResetStar);
        EventManager.StartListening("ToCheckpoint", ResetStarNotSaved);
        EventManager.StartListening("Checkpoint", ApplyStar);
        EventManager.StartListening("RebuildLevel", ResetStarEditor);
    }

    void OnDisable()
    {
        EventManager.StopListening("ToggleGameState", ResetStar);
        EventManager.StopListening("ToCheckpoint", ResetStarNotSaved);
        EventManager.StopListening("Checkpoint", ApplyStar);
        EventManager.StopListening("RebuildLevel", ResetStarEditor);
    }

    void ApplyStar()
    {
        // The three disabled parts together mark a picked star, and saved keeps a star from being
        // counted twice across checkpoints.
        if (coll.enabled == false && rend.enabled == false && rotateScript.enabled == false && !saved)
        {
            saved = true;
            InGameController.Instance.GetStar();
        }
    }

    void ResetStarNotSaved()
    {
        if (!saved)
        {
            coll.enabled = true;
            rend.enabled = true;
            rotateScript.enabled = true;
        }
    }

    void ResetStar()
    {
        coll.enabled = true;
        rend.enabled = true;
        rotateScript.enabled = true;
        saved = false;
    }

    void ResetStarEditor()
    {
        if(LevelEditor.Instance != null && LevelEditor.Instance.enabled == true)
        {

            coll.enabled = true;
            rend.enabled = true;
            rotateScript.enabled = true;
            saved = false;
        }
    }
}
