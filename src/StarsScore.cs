/*
 * The star balance lives only in PlayerPrefs under "Stars", and every change writes it and then
 * refreshes starsText. DecreaseStars refuses a cost larger than the balance and leaves the balance
 * unchanged. The panel and button coroutines hold their state at Moving for one second and then
 * set the end state. A second call during a move starts another coroutine, so the coroutine that
 * finishes last decides the state.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// The player's star balance, kept in PlayerPrefs ("Stars") and shown in starsText. The add-stars
/// panel and the buy button are moved by the animator; their states are Moving until the
/// animation has played (1 s).
/// </summary>
public class StarsScore : MonoBehaviour
{
	public enum PanelState { Opened, Closed, Moving }
	public static StarsScore Instance;
	public Text starsText;
	public Animator animator;
	public PanelState addPanelState = PanelState.Closed;
	public PanelState buyButtonState = PanelState.Closed;

	void Awake ()
	{
		Instance = this;
		// Runs in Awake, so starsText must already be assigned in the scene.
		UpdateText ();
	}

	void UpdateText ()
	{
		starsText.text = PlayerPrefs.GetInt ("Stars", 0).ToString ();
	}

	public bool DecreaseStars (int cost)
	{
		int stars = PlayerPrefs.GetInt ("Stars", 0);
		// With a balance of 5, a cost of 7 returns false and leaves 5. A cost of 5 leaves 0 and
		// returns true.
		if (stars < cost)
			return false;
		PlayerPrefs.SetInt ("Stars", stars - cost);
		UpdateText ();
		return true;
	}

	public void IncreaseStars (int count)
	{
		PlayerPrefs.SetInt ("Stars", PlayerPrefs.GetInt ("Stars", 0) + count);
		UpdateText ();
	}

	public void ResetScore ()
	{
		PlayerPrefs.SetInt ("Stars", 0);
		UpdateText ();
	}

	void Animate (string state)
	{
		// Layer -1 and normalized time 0 restart the state from its beginning, even if it is
		// already playing.
		animator.Play (state, -1, 0f);
	}

	IEnumerator MoveAddPanel (string state, PanelState endState)
	{
		addPanelState = PanelState.Moving;
		Animate (state);
		// WaitForSeconds counts scaled time, so while timeScale is 0 the state stays Moving.
		yield return new WaitForSeconds (1f);
		addPanelState = endState;
	}

	IEnumerator MoveBuyButton (string state, PanelState endState)
	{
		buyButtonState = PanelState.Moving;
		Animate (state);
		yield return new WaitForSeconds (1f);
		buyButtonState = endState;
	}

	public void AnimateCantUpdate () { Animate ("StarsScore CantUpdate"); }
	public void AnimateShow () { Animate ("StarsScore Show"); }
	public void AnimateHide () { Animate ("StarsScore Hide"); }
	public void AnimateUpdate () { Animate ("StarsScore Update"); }
	public void AnimateShowSlow () { Animate ("StarsScore ShowSlow"); }
	public void AnimateBikeBack () { Animate ("StarsScore BikeBack"); }
	public void AnimateBike () { Animate ("StarsScore Bike"); }

	public void AnimateOpenAddPanel () { StartCoroutine (MoveAddPanel ("StarsScore OpenAddPanel", PanelState.Opened)); }
	public void AnimateCloseAddPanel () { StartCoroutine (MoveAddPanel ("StarsScore CloseAddPanel", PanelState.Closed)); }
	public void AnimateBikeOpenAddPanel () { StartCoroutine (MoveAddPanel ("StarsScore BikeOpenAddPanel", PanelState.Opened)); }
	public void AnimateBikeCloseAddPanel () { StartCoroutine (MoveAddPanel ("StarsScore BikeCloseAddPanel", PanelState.Closed)); }
	public void AnimateBuyButtonShow () { StartCoroutine (MoveBuyButton ("StarsScore BuyButtonShow", PanelState.Opened)); }
	public void AnimateBuyButtonHide () { StartCoroutine (MoveBuyButton ("StarsScore BuyButtonHide", PanelState.Closed)); }
}
