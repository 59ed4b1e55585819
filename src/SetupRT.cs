using UnityEngine;
using System.Collections;

/// <summary>
/// Sits on the main camera and blurs the screen through blurMaterial ("_Amount" 0 = sharp, 1 =
/// fully blurred).
/// </summary>
public class SetupRT : MonoBehaviour
{
	public static SetupRT Instance;
	public Material blurMaterial;

	void Awake ()
	{
		Instance = this;
	}

	public void BlurOut (float time)
	{
		StartCoroutine (Blur (time));
	}

	// Counts unscaled time: Menu.Loading slows timeScale while this runs.
	IEnumerator Blur (float time)
	{
		float timer = 0f;
		while (timer < time)
		{
			blurMaterial.SetFloat ("_Amount", timer / time);
			timer += Time.unscaledDeltaTime;
			yield return null;
		}
		blurMaterial.SetFloat ("_Amount", 1f);
	}
}
