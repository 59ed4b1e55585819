using UnityEngine;

/// <summary>
/// Opens the in-game add-stars panel when a purchase lacks stars.
/// </summary>
public class StarsScoreIngame : MonoBehaviour
{
    public static StarsScoreIngame Instance;
    public GameObject addPanel;
    public Animator animator;

    void Awake()
    {
        Instance = this;
    }

    public void AnimateOpenAddPanel()
    {
        addPanel.SetActive(true);
        animator.Play("AddPanel Open");
    }
}
