using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The built-in levels of one difficulty, from a Resources folder. Each element shows the level's
/// name, its lock with the cost in stars, and the stars earned (objectives done); a tap plays an
/// unlocked level or buys a locked one.
/// </summary>
public class LevelsList : MonoBehaviour
{
	public string folder = "Levels/Easy/";
	public List<int> levelCosts = new List<int> (); // Cost in stars per level, in list order
	public RectTransform elementPrefab;
	private RectTransform content;
	private List<string> levels = new List<string> ();
	private List<Transform> elements = new List<Transform> ();
	private List<int> objectivesCounts = new List<int> ();

	/// <summary>
	/// Called from Menu.Awake, maybe before this list's own Awake.
	/// </summary>
	public void SetUp ()
	{
		content = (RectTransform)transform.Find ("Viewport/Content");
		levels = LevelFileManager.Instance.GetLevelsInResources (folder);
		SetUpLocks ();
		for (int i = 0; i < levels.Count; i++)
		{
			Level.LevelClass level = (Level.LevelClass)BinarySaver.LoadResources (folder + levels [i]);
			objectivesCounts.Add (level.objectives.Count);

			Transform element = Instantiate (elementPrefab, content.localPosition, elementPrefab.rotation);
			element.SetParent (content, false);
			element.gameObject.SetActive (true);
			element.localPosition = new Vector2 (i * elementPrefab.rect.width, element.localPosition.y);
			element.name = levels [i];
			element.Find ("LevelName").GetComponent<Text> ().text = levels [i];
			int index = i;
			element.GetComponent<Button> ().onClick.AddListener (() => ElementClick (index));
			elements.Add (element);
			UpdateElement (i);
		}
		content.offsetMax = new Vector2 (levels.Count * elementPrefab.rect.width, content.offsetMax.y);
	}

	// The same key InGameController.SetUpNextButton reads, e.g. "easy1Lock" for "easy1-F".
	string LockKey (string levelName)
	{
		return levelName.Remove (levelName.Length - 2) + "Lock";
	}

	void SetUpLocks ()
	{
		for (int i = 0; i < levels.Count; i++)
		{
			if (!PlayerPrefs.HasKey (LockKey (levels [i])))
			{
				if (levelCosts [i] == 0)
					PlayerPrefs.SetInt (LockKey (levels [i]), 1);
				else
					PlayerPrefs.SetInt (LockKey (levels [i]), 0);
			}
		}
	}

	void UpdateElement (int i)
	{
		bool locked = PlayerPrefs.GetInt (LockKey (levels [i])) != 1;
		elements [i].Find ("Lock").gameObject.SetActive (locked);
		elements [i].Find ("Lock/CostText").GetComponent<Text> ().text = levelCosts [i].ToString ();

		int done = 0;
		for (int o = 0; o < objectivesCounts [i]; o++)
			if (PlayerPrefs.GetInt (levels [i] + "Objective" + o) == 1)
				done++;
		elements [i].Find ("StarsText").GetComponent<Text> ().text = done + "/" + objectivesCounts [i];
	}

	/// <summary>
	/// Refreshes every element; the lock keys are seeded again first, as after a reset.
	/// </summary>
	public void UpdateAllElements ()
	{
		SetUpLocks ();
		for (int i = 0; i < elements.Count; i++)
			UpdateElement (i);
	}

	void ElementClick (int i)
	{
		if (PlayerPrefs.GetInt (LockKey (levels [i])) == 1)
		{
			Menu.Instance.LoadLevel ("Game", true, folder + levels [i], levels [i]);
		}
		else if (StarsScore.Instance.DecreaseStars (levelCosts [i]))
		{
			PlayerPrefs.SetInt (LockKey (levels [i]), 1);
			UpdateAllElements ();
			Menu.Instance.GetLevel ();
		}
		else
		{
			Menu.Instance.CantGetLevel ();
		}
	}
}
