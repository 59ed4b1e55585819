/*
 * Makes the renderer blink by copying its material into selectedMat, putting that on the renderer,
 * and sliding its colour between the original colour and newCol every frame.
 */
using System.Collections;
using UnityEngine;

public class MaterialColorBlink : MonoBehaviour
{
	public Renderer rend;

	public Color newCol = Color.yellow;

	public Material selectedMat;

	private Color col;

	private void Start()
	{
		selectedMat.shader = rend.material.shader;
		selectedMat.CopyPropertiesFromMaterial(rend.material);
		this.col = selectedMat.color;
		base.StartCoroutine("MaterialColorBlinking");
	}

	private IEnumerator MaterialColorBlinking()
	{
		float t = 0f;
		this.rend.material = selectedMat;
		for (;;)
		{
			// t runs 0 to 1 and back once per second; at 0.25 s t is 0.5, at 0.5 s it is 1, at 1 s
			// it is 0.
			t = Mathf.PingPong(Time.time * 2f, 1f);
			selectedMat.color = Color.Lerp(col, newCol, t);
			yield return null;
		}
	}
}
