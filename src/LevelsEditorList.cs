using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LevelsEditorList : MonoBehaviour 
{
	public int levelsCount; // Levels count in list
	public RectTransform elementPrefab; // Level element prefab
	private RectTransform content; // Scrollview content rect transform

	private void Awake()
	{
		// Set up needed values
		content = (RectTransform) transform.Find("Viewport/Content");
		// Children already under Content count as occupied slots minus one, so the first added
		// level is placed right after them.
		levelsCount = content.childCount - 1;

		// Get all level names in levels directory
		List<string> levelNames = LevelFileManager.Instance.GetLevelsInDirectory();
		foreach (string level in levelNames)
		{	
			// Add each level to list
			AddLevelElement(level);
		}
	}

	/// <summary>
	/// Adds a level element to the level list
	/// </summary>
	/// <param name="levelName">Level name</param>
	public void AddLevelElement(string levelName)
	{
		// Instantiate element prefab
		Transform element = Instantiate(elementPrefab, content.localPosition, elementPrefab.rotation);
		element.SetParent(content, false);
		element.gameObject.SetActive(true);

		// Set position next to the previous element and name the element after the level
		element.localPosition = new Vector2(levelsCount * elementPrefab.rect.width, element.localPosition.y);
		element.name = levelName;

		// Get actual level name
		int index = levelName.IndexOf("-");
		// Level file names are expected to hold a '-'; without one IndexOf returns -1 and
		// Substring throws, so no element gets set up.
		string actualLevelName = levelName.Substring(0, index);

		// Set or localize level name
		if (!string.IsNullOrEmpty(actualLevelName))
		{
			element.Find("LevelNameMask/LevelName").GetComponent<Text>().text = actualLevelName;
		}
		else
		{
			element.Find("LevelNameMask/LevelName").GetComponent<LocalizatronCall>().enabled = true;
		}

		// Get level biome from level name and set enabled appropriate image
		switch (levelName.Substring(levelName.Length - 5, 1))
		{
			case "D":
				element.Find("Desert").GetComponent<Image>().enabled = true;
				break;

			case "A":
				element.Find("Arctic").GetComponent<Image>().enabled = true;
				break;

			case "F":
				element.Find("Forest").GetComponent<Image>().enabled = true;
				break;
		}

		// Add edit click listener to button
		element.Find("EditButton").GetComponent<Button>().onClick.AddListener(() => EditLevel(levelName.Remove(levelName.Length - 4)));

		levelsCount++;
		// Width is one element wider than the count, giving extra scroll room past the last card.
		content.offsetMax = new Vector2((levelsCount + 1) * elementPrefab.rect.width, content.offsetMax.y); // Set content offset max x to size of element times count + 1 (makeshift scroll fix)
	}

	/// <summary>
	/// Deletes level & removes element from list
	/// </summary>
	/// <param name="t">Rect transform of element</param>
	public void DeleteLevel(Transform t)
	{
		LevelFileManager.Instance.DeleteLevel(t.name);

		// The cards after it move one place left, so no gap stays and the next card added goes
		// after the last one.
		foreach (Transform element in content)
		{
			if (element.localPosition.x > t.localPosition.x)
				element.localPosition -= new Vector3(elementPrefab.rect.width, 0, 0);
		}
		Destroy(t.gameObject);
		// Runs before the decrement, so the width drops to exactly one element less than before.
		content.offsetMax = new Vector2(levelsCount * elementPrefab.rect.width, content.offsetMax.y); // Shrink content width by one element
		levelsCount--;
	}
	
	/// <summary>
	/// Loads level in editor
	/// </summary>
	/// <param name="levelName">Level name</param>
	public void EditLevel(string levelName)
	{
		// Load editor scene with desired level name
		Menu.Instance.LoadLevel("Editor", false, levelName, "default");
	}
}
