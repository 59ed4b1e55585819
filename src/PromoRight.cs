using UnityEngine;

/// <summary>
/// The promo panel shown beside the pause and finish panels.
/// </summary>
public class PromoRight : MonoBehaviour
{
    public static PromoRight Instance;
    public GameObject panel;

    void Awake()
    {
        Instance = this;
    }

    public void Init()
    {
        panel.SetActive(true);
    }

    public void Hide()
    {
        panel.SetActive(false);
    }
}
