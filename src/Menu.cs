/*
 * Runs the main menu scene: intro and screen-to-screen animations, level launching, the shop where
 * bikes, wheels, helmets and rider clothes are browsed, bought and equipped, settings, and the
 * user-level browser. Ownership and the equipped choice of each item live in PlayerPrefs under
 * string keys that SetUpItems creates, Start reads, and ItemSelect, Back and ResetYes update.
 * Browsing an item runs SwitchItem, which fades a material property out, swaps the mesh or object,
 * and fades it back in; matPropertyCoroutine stays set for that whole swap and blocks further
 * browsing until the fade-in clears it. Menu navigation is a state machine over MenuState: each
 * button plays an animator state and records the new state, and Back maps each state to its
 * parent. Before any scene change, values for the next scene go into the static SceneToScene
 * fields; the menu reads them back when it reloads.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Advertisements;
using System;

public class Menu : MonoBehaviour
{
	/// <summary>
	/// Assigned in Start rather than Awake, so other objects can only rely on it from their own
	/// Start onward.
	/// </summary>
	public static Menu Instance;
	/// <summary>
	/// Each list is set up in Awake and refreshed after a progress reset in ResetYes.
	/// </summary>
	public List<LevelsList> levelLists = new List<LevelsList> ();
	public UserLevelsList userLevelsList;
	public LevelsEditorList levelsEditorList;
	/// <summary>
	/// The level row waiting for the delete confirmation; DeleteLevel stores it and DeleteYes
	/// passes it on.
	/// </summary>
	private Transform levelElementDelete;
	public Animator camAnimator;
	public Animator logoAnimator;
	public Animator menuAnimator;
	public Button nextItemButton, prevItemButton;
	public RectTransform selectButton;
	public Text itemCounterText;

	/// <summary>
	/// Decides what Back and AddPanel do; it is also copied to SceneToScene so a reloaded menu can
	/// return to the same screen.
	/// </summary>
	public MenuState menuState;

	public GameObject selectStarImage;
	public GameObject selectCost;
	public Text selectCostText;
	public GameObject selectText;
	public GameObject selectedText;
	public Image bikeIcon, wheelsIcon, helmetIcon, upBodyIcon, lowBodyIcon;

	/// <summary>
	/// Selects which item list PrevItem, NextItem, ItemSelect, SwitchItem and
	/// UpdateSelectionButtons act on. Back and ResetYes overwrite it for a moment so that
	/// SwitchItem takes a chosen branch.
	/// </summary>
	public CustomizationState customizationState;
	private Transform currentBike;
	/// <summary>
	/// Index of the bike being browsed. It can differ from the saved "CurrentBike" until ItemSelect
	/// stores it, and Back sets it back to the saved value.
	/// </summary>
	private int bikeIndex;
	public Material bikeMaterial;
	public List<Item> bikes = new List<Item> ();
	public MeshFilter helmetMeshFilter;
	private Mesh currentHelmet;
	private int helmetIndex;
	public Material helmetMaterial;
	public List<Item> helmets = new List<Item> ();
	public Material wheelsMaterial;
	public SkinnedMeshRenderer upBodyMR;
	private Mesh currentUpBody;
	private int upBodyIndex;
	public Material upBodyMaterial;
	public List<Item> upBodies = new List<Item> ();
	public SkinnedMeshRenderer lowBodyMR;
	private Mesh currentLowBody;
	private int lowBodyIndex;
	public Material lowBodyMaterial;
	public List<Item> lowBodies = new List<Item> ();
	public float fadeTime = 1.0f;
	/// <summary>
	/// Handles to running coroutines. While matPropertyCoroutine is non-null, an item swap is in
	/// progress and the customization controls ignore input; timeScaleCoroutine is kept so it can
	/// be stopped before a new time-scale change starts.
	/// </summary>
	public Coroutine timeScaleCoroutine, matPropertyCoroutine, logoCoroutine;
	public Button screenTapButton;
	/// <summary>
	/// Only entries 0 and 1 are read, as music start positions in LogoOrUI, so the array needs at
	/// least two entries.
	/// </summary>
	public float[] songTimes;
	public Text appText;
	/// <summary>
	/// Length in real seconds of each half of an item swap: first the fade out, then the fade in.
	/// </summary>
	public float switchTime = 0.2f;

	public IKPositions ikPositions;
	/// <summary>
	/// A group of transforms that are shown or hidden together as one choice, such as one wheel set
	/// of a bike, with its star cost.
	/// </summary>
	[System.Serializable]
	public class ItemParts
	{
		public Transform[] items;
		public int itemCost;
	}
	/// <summary>
	/// One shop entry: a transform or a mesh to show, its cost, and for bikes the list of part
	/// sets. The two hidden fields are runtime state, namely the part set being shown and its
	/// index.
	/// </summary>
	[System.Serializable]
	public class Item
	{
		public Transform item;
		public Mesh itemMesh;
		public int itemCost;
		[HideInInspector]
		public Transform[] currentItemParts;
		[HideInInspector]
		public int itemPartsIndex;
		public List<ItemParts> itemParts = new List<ItemParts>();
	}
	/// <summary>
	/// Per-bike anchors for the rider's hand and foot IK targets; each array is indexed by bike
	/// index, so it needs one entry per bike.
	/// </summary>
	[System.Serializable]
	public class IKPositions
	{
		public Transform[] Hand_L_Positions = new Transform [4];
		public Transform Hand_L;
		public Transform[] Hand_R_Positions = new Transform [4];
		public Transform Hand_R;
		public Transform[] Foot_L_Positions = new Transform [4];
		public Transform Foot_L;
		public Transform[] Foot_R_Positions = new Transform [4];
		public Transform Foot_R;
		/// <summary>
		/// Moves each IK target under the anchor for the given bike and zeroes its local position,
		/// so the target sits exactly on that anchor. An index beyond an array's length throws.
		/// </summary>
		public void SetPos (int bikeIndex)
		{
			Hand_L.SetParent(Hand_L_Positions [bikeIndex]);
			Hand_L.localPosition = Vector3.zero;
			Hand_R.SetParent(Hand_R_Positions [bikeIndex]);
			Hand_R.localPosition = Vector3.zero;
			Foot_L.SetParent(Foot_L_Positions [bikeIndex]);
			Foot_L.localPosition = Vector3.zero;
			Foot_R.SetParent(Foot_R_Positions [bikeIndex]);
			Foot_R.localPosition = Vector3.zero;
		}
	}

	/// <summary>
	/// Fills any missing PlayerPrefs keys before Start reads them; in Unity, every Awake in the
	/// scene runs before any Start.
	/// </summary>
	void Awake ()
	{
		foreach (LevelsList levelList in levelLists)
			levelList.SetUp ();

		appText.text = "MOTO DELIGHT (v." + Application.version + ")";
		SetUpItems ();
	}

	/// <summary>
	/// Writes only keys that do not exist yet, so saved progress survives, while a fresh install or
	/// a reset gets defaults. An item with cost 0 starts with flag 1 (owned), every other item with
	/// 0, and each "Current" key starts at index 0.
	/// </summary>
	void SetUpItems ()
	{
		for (int i = 0; i < bikes.Count; i++)
		{
			// Example keys: bike 2 uses "Bike2Lock", so its availability is checked by this key.
			if (!PlayerPrefs.HasKey ("Bike" + i + "Lock"))
			{
				if (bikes [i].itemCost == 0)
					PlayerPrefs.SetInt ("Bike" + i + "Lock", 1);
				else
					PlayerPrefs.SetInt ("Bike" + i + "Lock", 0);
			}

			for (int j = 0; j < bikes [i].itemParts.Count; j++)
			{
				// Wheel keys start with the bike index: wheel set 1 of bike 2 uses "2Wheels1Lock",
				// and bike 2's equipped set is under "2CurrentWheels".
				if (!PlayerPrefs.HasKey (i + "Wheels" + j + "Lock"))
				{
					if (bikes [i].itemParts [j].itemCost == 0)
						PlayerPrefs.SetInt (i + "Wheels" + j + "Lock", 1);
					else
						PlayerPrefs.SetInt (i + "Wheels" + j + "Lock", 0);
				}
			}

			if (!PlayerPrefs.HasKey (i + "CurrentWheels"))
				PlayerPrefs.SetInt (i + "CurrentWheels", 0);
		}

		if (!PlayerPrefs.HasKey ("CurrentBike"))
			PlayerPrefs.SetInt ("CurrentBike", 0);

		for (int i = 0; i < helmets.Count; i++)
		{
			if (!PlayerPrefs.HasKey ("Helmet" + i + "Lock"))
			{
				if (helmets [i].itemCost == 0)
					PlayerPrefs.SetInt ("Helmet" + i + "Lock", 1);
				else
					PlayerPrefs.SetInt ("Helmet" + i + "Lock", 0);
			}
		}

		if (!PlayerPrefs.HasKey ("CurrentHelmet"))
			PlayerPrefs.SetInt ("CurrentHelmet", 0);

		for (int i = 0; i < upBodies.Count; i++)
		{
			if (!PlayerPrefs.HasKey ("UpBody" + i + "Lock"))
			{
				if (upBodies [i].itemCost == 0)
					PlayerPrefs.SetInt ("UpBody" + i + "Lock", 1);
				else
					PlayerPrefs.SetInt ("UpBody" + i + "Lock", 0);
			}
		}

		if (!PlayerPrefs.HasKey ("CurrentUpBody"))
			PlayerPrefs.SetInt ("CurrentUpBody", 0);

		for (int i = 0; i < lowBodies.Count; i++)
		{
			if (!PlayerPrefs.HasKey ("LowBody" + i + "Lock"))
			{
				if (lowBodies [i].itemCost == 0)
					PlayerPrefs.SetInt ("LowBody" + i + "Lock", 1);
				else
					PlayerPrefs.SetInt ("LowBody" + i + "Lock", 0);
			}
		}
		if (!PlayerPrefs.HasKey ("CurrentLowBody"))
			PlayerPrefs.SetInt ("CurrentLowBody", 0);
	}

	/// <summary>
	/// Hides every bike and every wheel set, then shows only the saved choices, so nothing stays
	/// visible from the scene's authored state. Each saved index must still be within its list, or
	/// the lookup throws.
	/// </summary>
	void Start()
	{
		Instance = this;

		for (int i = 0; i < bikes.Count; i++)
		{
			bikes [i].item.gameObject.SetActive (false);

			for (int j = 0; j < bikes [i].itemParts.Count; j++)
			{
				foreach (Transform wheelsPart in bikes [i].itemParts [j].items)
					wheelsPart.gameObject.SetActive (false);
				}
		}

		bikeIndex = PlayerPrefs.GetInt ("CurrentBike");
		currentBike = bikes [bikeIndex].item;
		currentBike.gameObject.SetActive (true);
		// Resets each material's "_Mod" to 0. SwitchItem fades this value to 1 and back, and a
		// swap interrupted by leaving the scene could leave it at 1 on the shared material.
		bikeMaterial.SetFloat ("_Mod", 0f);

		helmetIndex = PlayerPrefs.GetInt ("CurrentHelmet");
		currentHelmet = helmets [helmetIndex].itemMesh;
		helmetMeshFilter.mesh = currentHelmet;
		helmetMaterial.SetFloat ("_Mod", 0f);

		// Every bike gets its saved wheel set shown, not only the current bike, so switching bikes
		// later shows the right wheels without extra work.
		for (int i = 0; i < bikes.Count; i++)
		{
			bikes[i].itemPartsIndex = PlayerPrefs.GetInt (i + "CurrentWheels");
			bikes[i].currentItemParts = bikes[i].itemParts[bikes[i].itemPartsIndex].items;
			foreach (Transform wheelsPart in bikes[i].currentItemParts)
				wheelsPart.gameObject.SetActive (true);
		}
		wheelsMaterial.SetFloat ("_Mod", 0f);

		upBodyIndex = PlayerPrefs.GetInt ("CurrentUpBody");
		currentUpBody = upBodies [upBodyIndex].itemMesh;
		upBodyMR.sharedMesh = currentUpBody;
		upBodyMaterial.SetFloat ("_Mod", 0f);

		lowBodyIndex = PlayerPrefs.GetInt ("CurrentLowBody");
		currentLowBody = lowBodies [lowBodyIndex].itemMesh;
		lowBodyMR.sharedMesh = currentLowBody;
		lowBodyMaterial.SetFloat ("_Mod", 0f);

		// Snaps the rider's hands and feet to the loaded bike; without this they stay on the
		// anchors set up in the scene.
		ikPositions.SetPos (bikeIndex);

		logoCoroutine = StartCoroutine (LogoOrUI ());

		// The Bike tab is highlighted (alpha 1) and the other tabs are dimmed to 0.3, matching the
		// Bike state that CustomizationStateSwitch starts from.
		bikeIcon.color = new Color (1f, 1f, 1f, 1f);
		wheelsIcon.color = new Color (1f, 1f, 1f, 0.3f);
		helmetIcon.color = new Color (1f, 1f, 1f, 0.3f);
		upBodyIcon.color = new Color (1f, 1f, 1f, 0.3f);
		lowBodyIcon.color = new Color (1f, 1f, 1f, 0.3f);
	}

	/// <summary>
	/// Chooses how the menu opens. When SceneToScene holds an animation name from an earlier visit,
	/// that menu animation replays, the menu state is restored, and the camera plays the intro or
	/// idle animation. Only the "MainMenu ShowIn" name gets the intro. Music position and mixer
	/// snapshot are set for the screen being restored.
	/// </summary>
	IEnumerator LogoOrUI ()
	{
		camAnimator.enabled = false;
		if (string.IsNullOrEmpty (SceneToScene.lastMenuAnimationName))
			SceneToScene.lastMenuAnimationName = "MainMenu ShowIn";
		
		if (string.IsNullOrEmpty (SceneToScene.lastMenuAnimationName)) {
			SoundManager.Instance.ChangeSnapshot ("MusicLowpass", 0f);
			SoundManager.Instance.SetSongTime (songTimes [0]);
			yield return new WaitForSeconds (2f);
			logoAnimator.SendMessage ("SetDelay", 1.5f);
			yield return new WaitForSeconds (1.5f);
			screenTapButton.gameObject.SetActive (false);
			yield return new WaitForSeconds (1.5f);
			camAnimator.enabled = true;
			SoundManager.Instance.ChangeSnapshot ("Default", 5f);
			if (!PlayerPrefs.HasKey ("firstStartLOGO"))
				PlayerPrefs.SetInt ("firstStartLOGO", 1);
		} else {
			screenTapButton.gameObject.SetActive (false);
			camAnimator.enabled = true;
			if (SceneToScene.lastMenuAnimationName == "MainMenu ShowIn") {
				camAnimator.Play ("MenuCamera Intro");
			} else {
				camAnimator.Play ("MenuCamera Idle");
			}

			SoundManager.Instance.ChangeSnapshot ("Default", 1f);
			SoundManager.Instance.SetSongTime (songTimes [1]);
			menuAnimator.Play (SceneToScene.lastMenuAnimationName);
			// Restores the screen that was open when the menu was left, so Back leads on from
			// there.
			menuState = SceneToScene.menuState;
			// The user-created levels screen keeps the star counter hidden and the music filtered,
			// matching what UserCreated does when that screen is opened.
			if (SceneToScene.lastMenuAnimationName != "MainMenu UserCreated F")
				StarsScore.Instance.AnimateShow ();
			else
				SoundManager.Instance.ChangeSnapshot ("MusicLowpass2", 1f);
		}
	}

	/// <summary>
	/// Skips the logo intro on a tap, but only once "firstStartLOGO" is 1, so the intro cannot be
	/// cut short until the flag has been set. It stops the intro coroutine and moves music and logo
	/// animation to later points.
	/// </summary>
	public void BreakLogo () {
		if (PlayerPrefs.GetInt ("firstStartLOGO") == 1) {
			StopCoroutine (logoCoroutine);
			screenTapButton.gameObject.SetActive (false);
			SoundManager.Instance.SetSongTime (8.6f);
			logoAnimator.Play ("Logo", 0, 0.72f);
			camAnimator.enabled = true;
			SoundManager.Instance.ChangeSnapshot ("Default", 5f);
		}
	}

	/// <summary>
	/// Records in SceneToScene what the next scene should load, starts the loading animation, mutes
	/// sound, and leaves the actual scene switch to the Loading coroutine. fileName and levelName
	/// default to "default" when the caller gives none.
	/// </summary>
	public void LoadLevel (string sceneName, bool resourcesLoad, string fileName = "default", string levelName = "default")
	{
		SoundManager.Instance.PlaySfx ("UI Click", 1f, 1f, 0f, false);
		SceneToScene.fileNameToLoad = fileName;
		SceneToScene.levelName = levelName;
		SceneToScene.loadFromResources = resourcesLoad;
		menuAnimator.enabled = true;
		menuAnimator.Play ("MainMenu Loading");
		StarsScore.Instance.AnimateHide ();
		SoundManager.Instance.ChangeSnapshot ("SoundOff", 1f);
		// The value passed as the duration is the Length of the clip-info array for layer 0 of the
		// menu animator.
		StartCoroutine (Loading (menuAnimator.GetCurrentAnimatorClipInfo (0).Length, sceneName));
	}

	/// <summary>
	/// Slows game time over the given span, then restores it and loads the scene. Time.timeScale
	/// must return to 1 first, because it is global and would carry into the next scene.
	/// </summary>
	IEnumerator Loading (float time, string sceneName)
	{
		SetupRT.Instance.BlurOut (2f);
		float initialTime = time;
		while (time > 0f)
		{
			// Example with time 1: the first frame gives 1/1+0.05 clamped to 1, and halfway it
			// gives 0.55. The 0.05 keeps the scale above zero so scaled deltaTime keeps shrinking
			// time and the loop ends. A smaller scale also makes deltaTime smaller, so in real
			// seconds the loop runs longer than time.
			Time.timeScale = Mathf.Clamp (time / initialTime + 0.05f, 0f, 1f);
			time -= Time.deltaTime;
			yield return null;
		}
		Time.timeScale = 1f;
		
		SceneManager.LoadScene (sceneName);
	}

	public void ShowMenu ()
	{
		menuAnimator.enabled = true;
		print ("ShowMenu menuAnimator.Play: " + SceneToScene.lastMenuAnimationName);
		menuAnimator.Play ("MainMenu ShowIn");
		StarsScore.Instance.AnimateShow ();
	}

	/// <summary>
	/// Raises alpha as time counts down: alpha is 1 - time/fadeTime, so with time equal to fadeTime
	/// it climbs from 0 toward 1. The level argument is not read.
	/// </summary>
	IEnumerator FadeIn (Image img, int level, float time)
	{
		Color colorFade = img.color;
		while (time > 0f)
		{
			colorFade.a = 1 - time / fadeTime;
			img.color = colorFade;
			time -= Time.deltaTime;
			yield return null;
		}
	}

	/// <summary>
	/// Lowers alpha from time/fadeTime toward 0, then sets exactly 0, because the last frame's
	/// value can still be slightly above zero.
	/// </summary>
	IEnumerator FadeOut (Image img, float time)
	{
		Color colorFade = img.color;
		while (time > 0f)
		{
			colorFade.a = time / fadeTime;
			img.color = colorFade;
			time -= Time.deltaTime;
			yield return null;
		}
		colorFade.a = 0f;
		img.color = colorFade;
	}

	public void Exit ()
	{
		SoundManager.Instance.PlaySfx ("UI Click", 1f, 1f, 0f, false);
		Application.Quit();
	}

	/// <summary>
	/// On the very first press, "played" is missing, so the player goes straight into the first
	/// easy level; every later press opens the Play menu.
	/// </summary>
	public void Play ()
	{
		if (PlayerPrefs.HasKey ("played"))
		{
			menuAnimator.enabled = true;
			menuState = MenuState.Play;
			menuAnimator.Play ("MainMenu Play");
		} else
		{
			PlayerPrefs.SetInt ("played", 1);
			LoadLevel ("Game", true, "Levels/Easy/easy1-F", "easy1-F");
		}
		SoundManager.Instance.PlaySfx ("UI Click", 1f, 1f, 0f, false);
	}

	/// <summary>
	/// Saves the return animation and state in SceneToScene, so coming back from the editor scene
	/// reopens this screen.
	/// </summary>
	public void Editor ()
	{
		menuAnimator.enabled = true;
		menuState = MenuState.Editor;
		menuAnimator.Play ("MainMenu Editor");
		SoundManager.Instance.PlaySfx ("UI Click", 1f, 1f, 0f, false);
		SceneToScene.lastMenuAnimationName = "MainMenu Editor F";
		SceneToScene.menuState = menuState;

	}

	public void Settings ()
	{
		menuAnimator.enabled = true;
		menuState = MenuState.Settings;
		menuAnimator.Play ("MainMenu Settings");
		SoundManager.Instance.PlaySfx ("UI Click", 1f, 1f, 0f, false);
	}

	/// <summary>
	/// Ignored while an item swap runs. The current* references are rebuilt from the indices so
	/// that SwitchItem later hides the object that is really shown.
	/// </summary>
	public void Customization ()
	{
		if (matPropertyCoroutine == null)
		{
			menuAnimator.enabled = true;
			menuState = MenuState.Customize;
			menuAnimator.Play ("MainMenu Bike");
			SoundManager.Instance.PlaySfx ("UI Click", 1f, 1f, 0f, false);
			StarsScore.Instance.AnimateBike ();

			currentBike = bikes [bikeIndex].item;
			currentHelmet = helmets [helmetIndex].itemMesh;
			bikes [bikeIndex].currentItemParts = bikes [bikeIndex].itemParts [bikes [bikeIndex].itemPartsIndex].items;
			currentUpBody = upBodies [upBodyIndex].itemMesh;
			currentLowBody = lowBodies [lowBodyIndex].itemMesh;

			switch (customizationState)
			{
				case CustomizationState.Bike:
					camAnimator.CrossFade ("MenuCamera BikeIdle", 0.05f);
					UpdateSelectionButtons ();
					break;
				case CustomizationState.Helmet:
					camAnimator.CrossFade ("MenuCamera HelmetIdle", 0.05f);
					UpdateSelectionButtons ();
					break;
				case CustomizationState.Wheels:
					camAnimator.CrossFade ("MenuCamera WheelsIdle", 0.05f);
					UpdateSelectionButtons ();
					// Entering on the Wheels tab slows time to 0.2, as CustomizationStateSwitch
					// does for that tab.
					timeScaleCoroutine = StartCoroutine (LerpTimeScale (0.2f, 1f));
					break;
				case CustomizationState.UpperBody:
					camAnimator.CrossFade ("MenuCamera UpBodyIdle", 0.05f);
					UpdateSelectionButtons ();
					break;
				case CustomizationState.LowerBody:
					camAnimator.CrossFade ("MenuCamera LowBodyIdle", 0.05f);
					UpdateSelectionButtons ();
					break;
			}
		}
	}

	/// <summary>
	/// Moves the browse index back one and starts the swap. The prev button is disabled at index 0
	/// by UpdateSelectionButtons, and that is what keeps the index from going negative. Input is
	/// ignored while a swap runs.
	/// </summary>
	public void PrevItem ()
	{
		if (matPropertyCoroutine == null)
		{
			SoundManager.Instance.PlaySfx ("UI Click", 1f, 1f, 0f, false);
			if (customizationState == CustomizationState.Bike)
			{
				bikeIndex--;
				UpdateSelectionButtons ();
				matPropertyCoroutine = StartCoroutine (SwitchItem (bikeIndex));
			} else if (customizationState == CustomizationState.Helmet)
			{
				helmetIndex--;
				UpdateSelectionButtons ();
				matPropertyCoroutine = StartCoroutine (SwitchItem (helmetIndex));
			} else if (customizationState == CustomizationState.Wheels)
			{
				bikes[bikeIndex].itemPartsIndex--;
				UpdateSelectionButtons ();
				matPropertyCoroutine = StartCoroutine (SwitchItem (bikes[bikeIndex].itemPartsIndex));
			} else if (customizationState == CustomizationState.UpperBody)
			{
				upBodyIndex--;
				UpdateSelectionButtons ();
				matPropertyCoroutine = StartCoroutine (SwitchItem (upBodyIndex));
			} else if (customizationState == CustomizationState.LowerBody)
			{
				lowBodyIndex--;
				UpdateSelectionButtons ();
				matPropertyCoroutine = StartCoroutine (SwitchItem (lowBodyIndex));
			}
		}
	}

	/// <summary>
	/// Same as PrevItem but forward. The next button is disabled at the last index, and that is
	/// what keeps the index within the list.
	/// </summary>
	public void NextItem ()
	{
		if (matPropertyCoroutine == null)
		{
			SoundManager.Instance.PlaySfx ("UI Click", 1f, 1f, 0f, false);
			if (customizationState == CustomizationState.Bike)
			{
				bikeIndex++;
				UpdateSelectionButtons ();
				matPropertyCoroutine = StartCoroutine (SwitchItem (bikeIndex));
			} else if (customizationState == CustomizationState.Helmet)
			{
				helmetIndex++;
				UpdateSelectionButtons ();
				matPropertyCoroutine = StartCoroutine (SwitchItem (helmetIndex));
			} else if (customizationState == CustomizationState.Wheels)
			{
				bikes[bikeIndex].itemPartsIndex++;
				UpdateSelectionButtons ();
				matPropertyCoroutine = StartCoroutine (SwitchItem (bikes[bikeIndex].itemPartsIndex));
			} else if (customizationState == CustomizationState.UpperBody)
			{
				upBodyIndex++;
				UpdateSelectionButtons ();
				matPropertyCoroutine = StartCoroutine (SwitchItem (upBodyIndex));
			} else if (customizationState == CustomizationState.LowerBody)
			{
				lowBodyIndex++;
				UpdateSelectionButtons ();
				matPropertyCoroutine = StartCoroutine (SwitchItem (lowBodyIndex));
			}
		}
	}

	/// <summary>
	/// Equips the browsed item if its flag is 1. Otherwise it tries to spend its cost in stars: on
	/// success it sets the flag, equips the item and hides the price; on failure the star counter
	/// plays its "cannot" animation. Equipping means only the PlayerPrefs "Current" key changes;
	/// what is shown was already swapped by SwitchItem.
	/// </summary>
	public void ItemSelect ()
	{
		if (customizationState == CustomizationState.Bike)
		{
			if (PlayerPrefs.GetInt ("Bike" + bikeIndex + "Lock") == 1)
			{
				selectText.SetActive (false);
				selectedText.SetActive (true);
				PlayerPrefs.SetInt ("CurrentBike", bikeIndex);
				// The bike at index 3 plays a different sound from the other bikes.
				if (bikeIndex != 3)
					SoundManager.Instance.PlaySfx ("BuyBike", 1f, 1f, 0f, false);
				else
					SoundManager.Instance.PlaySfx ("BuyBicycle", 1f, 1f, 0f, false);
			} else
			{
				// DecreaseStars returns whether the stars were spent; the item is unlocked only
				// when it returns true.
				if (StarsScore.Instance.DecreaseStars (bikes [bikeIndex].itemCost))
				{
					PlayerPrefs.SetInt ("Bike" + bikeIndex + "Lock", 1);
					PlayerPrefs.SetInt ("CurrentBike", bikeIndex);
					selectStarImage.SetActive (false);
					selectCost.SetActive (false);
					selectText.SetActive (false);
					selectedText.SetActive (true);
					SoundManager.Instance.PlaySfx ("UI Purchase", 1f, 1f, 0f, false);
				} else
				{
					StarsScore.Instance.AnimateCantUpdate ();
					SoundManager.Instance.PlaySfx ("UI CantPurchase", 1f, 1f, 0f, false);
				}
			}
		}
		else if (customizationState == CustomizationState.Helmet)
		{
			if (PlayerPrefs.GetInt ("Helmet" + helmetIndex + "Lock") == 1)
			{
				selectText.SetActive (false);
				selectedText.SetActive (true);
				PlayerPrefs.SetInt ("CurrentHelmet", helmetIndex);
				SoundManager.Instance.PlaySfx ("BuyHelmet", 1f, 1f, 0f, false);
			} else
			{
				if (StarsScore.Instance.DecreaseStars (helmets [helmetIndex].itemCost))
				{
					PlayerPrefs.SetInt ("Helmet" + helmetIndex + "Lock", 1);
					PlayerPrefs.SetInt ("CurrentHelmet", helmetIndex);
					selectStarImage.SetActive (false);
					selectCost.SetActive (false);
					selectText.SetActive (false);
					selectedText.SetActive (true);
					SoundManager.Instance.PlaySfx ("UI Purchase", 1f, 1f, 0f, false);
				} else
				{
					StarsScore.Instance.AnimateCantUpdate ();
					SoundManager.Instance.PlaySfx ("UI CantPurchase", 1f, 1f, 0f, false);
				}
			}
		}
		else if (customizationState == CustomizationState.Wheels)
		{
			// Wheel keys are per bike, so the same wheel index on another bike has its own flag
			// and its own equipped value.
			if (PlayerPrefs.GetInt (bikeIndex + "Wheels" + bikes [bikeIndex].itemPartsIndex + "Lock") == 1)
			{
				selectText.SetActive (false);
				selectedText.SetActive (true);
				PlayerPrefs.SetInt (bikeIndex + "CurrentWheels", bikes [bikeIndex].itemPartsIndex);
				SoundManager.Instance.PlaySfx ("BuyParts", 1f, 1f, 0f, false);
			} else
			{
				if (StarsScore.Instance.DecreaseStars (bikes [bikeIndex].itemParts[bikes [bikeIndex].itemPartsIndex].itemCost))
				{
					PlayerPrefs.SetInt (bikeIndex + "Wheels" + bikes [bikeIndex].itemPartsIndex + "Lock", 1);
					PlayerPrefs.SetInt (bikeIndex + "CurrentWheels", bikes [bikeIndex].itemPartsIndex);
					selectStarImage.SetActive (false);
					selectCost.SetActive (false);
					selectText.SetActive (false);
					selectedText.SetActive (true);
					SoundManager.Instance.PlaySfx ("UI Purchase", 1f, 1f, 0f, false);
				} else
				{
					StarsScore.Instance.AnimateCantUpdate ();
					SoundManager.Instance.PlaySfx ("UI CantPurchase", 1f, 1f, 0f, false);
				}
			}
		}
		else if (customizationState == CustomizationState.UpperBody)
		{
			if (PlayerPrefs.GetInt ("UpBody" + upBodyIndex + "Lock") == 1)
			{
				selectText.SetActive (false);
				selectedText.SetActive (true);
				PlayerPrefs.SetInt ("CurrentUpBody", upBodyIndex);
				SoundManager.Instance.PlaySfx ("BuyCloth", 1f, 1f, 0f, false);
			} else
			{
				if (StarsScore.Instance.DecreaseStars (upBodies [upBodyIndex].itemCost))
				{
					PlayerPrefs.SetInt ("UpBody" + upBodyIndex + "Lock", 1);
					PlayerPrefs.SetInt ("CurrentUpBody", upBodyIndex);
					selectStarImage.SetActive (false);
					selectCost.SetActive (false);
					selectText.SetActive (false);
					selectedText.SetActive (true);
					SoundManager.Instance.PlaySfx ("UI Purchase", 1f, 1f, 0f, false);
				} else
				{
					StarsScore.Instance.AnimateCantUpdate ();
					SoundManager.Instance.PlaySfx ("UI CantPurchase", 1f, 1f, 0f, false);
				}
			}
		}
		else if (customizationState == CustomizationState.LowerBody)
		{
			if (PlayerPrefs.GetInt ("LowBody" + lowBodyIndex + "Lock") == 1)
			{
				selectText.SetActive (false);
				selectedText.SetActive (true);
				PlayerPrefs.SetInt ("CurrentLowBody", lowBodyIndex);
				SoundManager.Instance.PlaySfx ("BuyCloth", 1f, 1f, 0f, false);
			} else
			{
				if (StarsScore.Instance.DecreaseStars (lowBodies [lowBodyIndex].itemCost))
				{
					PlayerPrefs.SetInt ("LowBody" + lowBodyIndex + "Lock", 1);
					PlayerPrefs.SetInt ("CurrentLowBody", lowBodyIndex);
					selectStarImage.SetActive (false);
					selectCost.SetActive (false);
					selectText.SetActive (false);
					selectedText.SetActive (true);
					SoundManager.Instance.PlaySfx ("UI Purchase", 1f, 1f, 0f, false);
				} else
				{
					StarsScore.Instance.AnimateCantUpdate ();
					SoundManager.Instance.PlaySfx ("UI CantPurchase", 1f, 1f, 0f, false);
				}
			}
		}
	}

	/// <summary>
	/// stateIndex comes from the tab buttons and is cast straight to CustomizationState, so it must
	/// follow the enum order: Bike 0, Wheels 1, Helmet 2, UpperBody 3, LowerBody 4. Pressing the
	/// tab that is already active does nothing.
	/// </summary>
	public void CustomizationStateSwitch (int stateIndex)
	{
		if (stateIndex == (int)customizationState)
			return;
		
		SoundManager.Instance.PlaySfx ("UI Click", 1f, 1f, 0f, false);
		customizationState = (CustomizationState)stateIndex;
		// Stops the running time-scale lerp before starting another one, so two coroutines do not
		// write Time.timeScale at once.
		if (timeScaleCoroutine != null)
			StopCoroutine (timeScaleCoroutine);

		// All tabs are dimmed first, then only the new one is set to full alpha in the switch
		// below.
		bikeIcon.color = new Color (1f, 1f, 1f, 0.3f);
		wheelsIcon.color = new Color (1f, 1f, 1f, 0.3f);
		helmetIcon.color = new Color (1f, 1f, 1f, 0.3f);
		upBodyIcon.color = new Color (1f, 1f, 1f, 0.3f);
		lowBodyIcon.color = new Color (1f, 1f, 1f, 0.3f);

		switch (customizationState)
		{
			case CustomizationState.Bike:
				bikeIcon.color = new Color (1f, 1f, 1f, 1f);
				// Passing the current normalizedTime keeps the camera's idle animation in phase
				// across tabs instead of restarting it. Every tab except Wheels also returns time
				// to 1, and Wheels slows it to 0.2.
				camAnimator.CrossFade ("MenuCamera BikeIdle", 0.05f, 0, camAnimator.GetCurrentAnimatorStateInfo (0).normalizedTime);
				timeScaleCoroutine = StartCoroutine (LerpTimeScale (1f, 1f));
				break;
			case CustomizationState.Wheels:
				wheelsIcon.color = new Color (1f, 1f, 1f, 1f);
				camAnimator.CrossFade ("MenuCamera WheelsIdle", 0.05f, 0, camAnimator.GetCurrentAnimatorStateInfo (0).normalizedTime);
				timeScaleCoroutine = StartCoroutine (LerpTimeScale (0.2f, 1f));
				break;
			case CustomizationState.Helmet:
				helmetIcon.color = new Color (1f, 1f, 1f, 1f);
				camAnimator.CrossFade ("MenuCamera HelmetIdle", 0.05f, 0, camAnimator.GetCurrentAnimatorStateInfo (0).normalizedTime);
				timeScaleCoroutine = StartCoroutine (LerpTimeScale (1f, 1f));
				break;
			case CustomizationState.UpperBody:
				upBodyIcon.color = new Color (1f, 1f, 1f, 1f);
				camAnimator.CrossFade ("MenuCamera UpBodyIdle", 0.05f, 0, camAnimator.GetCurrentAnimatorStateInfo (0).normalizedTime);
				timeScaleCoroutine = StartCoroutine (LerpTimeScale (1f, 1f));
				break;
			case CustomizationState.LowerBody:
				lowBodyIcon.color = new Color (1f, 1f, 1f, 1f);
				camAnimator.CrossFade ("MenuCamera LowBodyIdle", 0.05f, 0, camAnimator.GetCurrentAnimatorStateInfo (0).normalizedTime);
				timeScaleCoroutine = StartCoroutine (LerpTimeScale (1f, 1f));
				break;
		}

		UpdateSelectionButtons ();
	}

	/// <summary>
	/// Swaps the shown item for the current tab. The material's "_Mod" is faded to 1, the object or
	/// mesh is replaced, then the value is faded back to 0. Only the fade-in has clearOnFinish set,
	/// so matPropertyCoroutine stays set until the whole swap ends. The branch is chosen before the
	/// first yield, which lets Back and ResetYes change customizationState right after
	/// StartCoroutine.
	/// </summary>
	IEnumerator SwitchItem (int itemIndex)
	{
		// WaitForSeconds counts scaled time, so the wait is scaled to match the fade's real-time
		// length. Example: switchTime 0.2 at timeScale 0.2 gives 0.04 scaled seconds, which is 0.2
		// real seconds.
		float waitTime = switchTime*Time.timeScale;
		if (customizationState == CustomizationState.Bike)
		{
			StartCoroutine (MaterialPropertyTo (bikeMaterial, "_Mod", 1f, switchTime, false, false));
			yield return new WaitForSeconds (waitTime);
			// The IK anchors move together with the bike swap, while the bike is faded out.
			ikPositions.SetPos (itemIndex);
			currentBike.gameObject.SetActive (false);
			currentBike = bikes [itemIndex].item;
			currentBike.gameObject.SetActive (true);
			StartCoroutine (MaterialPropertyTo (bikeMaterial, "_Mod", 0f, switchTime, true, false));
		}
		else if (customizationState == CustomizationState.Helmet)
		{
			StartCoroutine (MaterialPropertyTo (helmetMaterial, "_Mod", 1f, switchTime, false, false));
			yield return new WaitForSeconds (waitTime);
			currentHelmet = helmets [itemIndex].itemMesh;
			helmetMeshFilter.mesh = currentHelmet;
			StartCoroutine (MaterialPropertyTo (helmetMaterial, "_Mod", 0f, switchTime, true, false));
		}
		else if (customizationState == CustomizationState.Wheels)
		{
			StartCoroutine (MaterialPropertyTo (wheelsMaterial, "_Mod", 1f, switchTime, false, false));
			yield return new WaitForSeconds (waitTime);
			// The old wheel set is hidden before the new one is shown, so only one set is ever
			// visible on the bike.
			foreach (Transform wheelsPart in bikes[bikeIndex].currentItemParts)
				wheelsPart.gameObject.SetActive (false);
			bikes[bikeIndex].currentItemParts = bikes [bikeIndex].itemParts [itemIndex].items;
			foreach (Transform wheelsPart in bikes[bikeIndex].currentItemParts)
				wheelsPart.gameObject.SetActive (true);
			StartCoroutine (MaterialPropertyTo (wheelsMaterial, "_Mod", 0f, switchTime, true, false));
		}
		else if (customizationState == CustomizationState.UpperBody)
		{
			StartCoroutine (MaterialPropertyTo (upBodyMaterial, "_Mod", 1f, switchTime, false, false));
			yield return new WaitForSeconds (waitTime);
			currentUpBody = upBodies [itemIndex].itemMesh;
			upBodyMR.sharedMesh = currentUpBody;
			StartCoroutine (MaterialPropertyTo (upBodyMaterial, "_Mod", 0f, switchTime, true, false));
		}
		else if (customizationState == CustomizationState.LowerBody)
		{
			StartCoroutine (MaterialPropertyTo (lowBodyMaterial, "_Mod", 1f, switchTime, false, false));
			yield return new WaitForSeconds (waitTime);
			currentLowBody = lowBodies [itemIndex].itemMesh;
			lowBodyMR.sharedMesh = currentLowBody;
			StartCoroutine (MaterialPropertyTo (lowBodyMaterial, "_Mod", 0f, switchTime, true, false));
		}
		UpdateSelectionButtons ();
	}

	/// <summary>
	/// Lerps a float material property from its value at start to desValue over time real seconds.
	/// It can optionally hide the current bike's parent for the Bike tab. When clearOnFinish is
	/// set, it releases the swap lock held by matPropertyCoroutine.
	/// </summary>
	IEnumerator MaterialPropertyTo (Material mat, string propertyName, float desValue, float time, bool clearOnFinish = true, bool deactivate = false)
	{
		float timer = time;
		float curValue = mat.GetFloat (propertyName);
		while (timer > 0f)
		{
			// deltaTime is scaled, so dividing by timeScale gives real seconds, and the fade lasts
			// the same at any time scale. Example: time 0.2 with 0.1 real seconds gone gives a
			// lerp factor of 0.5.
			timer -= Time.deltaTime/Time.timeScale;
			mat.SetFloat (propertyName, Mathf.Lerp (curValue, desValue, 1f-timer/time));
			yield return null;
		}
		if (deactivate) {
			switch (customizationState) {
			case CustomizationState.Bike:
				currentBike.parent.gameObject.SetActive (false);
				break;
			}
		}
		// Clearing the handle here, not in SwitchItem, is what lets PrevItem, NextItem,
		// Customization and Back accept input again.
		if (clearOnFinish)
			matPropertyCoroutine = null;
	}

	/// <summary>
	/// Lerps Time.timeScale toward the target over switchTime real seconds, then sets the exact
	/// target. It returns at once if the scale already matches.
	/// </summary>
	IEnumerator LerpTimeScale (float newTimeScale, float switchTime)
	{
		if (Time.timeScale == newTimeScale)
			yield break;

		float timer = switchTime;
		while (timer > 0f)
		{
			timer -= Time.deltaTime/Time.timeScale;
			// Each frame lerps from the current scale rather than the start value, so the change
			// is fast at first and slows near the end. The final assignment removes any remainder.
			Time.timeScale = Mathf.Lerp (Time.timeScale, newTimeScale, 1f-timer/switchTime);
			yield return null;
		}
		Time.timeScale = newTimeScale;
	}

	/// <summary>
	/// Refreshes the buy/select button, the prev/next buttons and the counter for the item being
	/// browsed. The local "locked" is true when the item's stored flag is 1, which is the state
	/// ItemSelect treats as owned; then the price is hidden and the select label shown.
	/// </summary>
	void UpdateSelectionButtons ()
	{
		bool locked = false;
		bool selected = false;
		int cost = 0;
		int index = 0;
		int maxIndex = 0;

		if (customizationState == CustomizationState.Bike)
		{
			if (PlayerPrefs.GetInt ("Bike" + bikeIndex + "Lock") == 1)
				locked = true;
			if (PlayerPrefs.GetInt ("CurrentBike") == bikeIndex)
				selected = true;
			cost = bikes [bikeIndex].itemCost;
			index = bikeIndex;
			maxIndex = bikes.Count;
		}
		else if (customizationState == CustomizationState.Helmet)
		{
			if (PlayerPrefs.GetInt ("Helmet" + helmetIndex + "Lock") == 1)
				locked = true;
			if (PlayerPrefs.GetInt ("CurrentHelmet") == helmetIndex)
				selected = true;
			cost = helmets [helmetIndex].itemCost;
			index = helmetIndex;
			maxIndex = helmets.Count;
		}
		else if (customizationState == CustomizationState.Wheels)
		{
			if (PlayerPrefs.GetInt (bikeIndex + "Wheels" + bikes [bikeIndex].itemPartsIndex + "Lock") == 1)
				locked = true;
			if (PlayerPrefs.GetInt (bikeIndex + "CurrentWheels") == bikes [bikeIndex].itemPartsIndex)
				selected = true;
			cost = bikes [bikeIndex].itemParts [bikes [bikeIndex].itemPartsIndex].itemCost;
			index = bikes [bikeIndex].itemPartsIndex;
			maxIndex = bikes [bikeIndex].itemParts.Count;
		}
		else if (customizationState == CustomizationState.UpperBody)
		{
			if (PlayerPrefs.GetInt ("UpBody" + upBodyIndex + "Lock") == 1)
				locked = true;
			if (PlayerPrefs.GetInt ("CurrentUpBody") == upBodyIndex)
				selected = true;
			cost = upBodies [upBodyIndex].itemCost;
			index = upBodyIndex;
			maxIndex = upBodies.Count;
		}
		else if (customizationState == CustomizationState.LowerBody)
		{
			if (PlayerPrefs.GetInt ("LowBody" + lowBodyIndex + "Lock") == 1)
				locked = true;
			if (PlayerPrefs.GetInt ("CurrentLowBody") == lowBodyIndex)
				selected = true;
			cost = lowBodies [lowBodyIndex].itemCost;
			index = lowBodyIndex;
			maxIndex = lowBodies.Count;
		}

		// Owned items show the select label; items not owned show the star icon and the cost.
		if (locked)
		{
			selectStarImage.SetActive (false);
			selectCost.SetActive (false);
			selectText.SetActive (true);
		} else
		{
			selectStarImage.SetActive (true);
			selectCost.SetActive (true);
			selectText.SetActive (false);
			selectCostText.text = cost+"";
		}
		if (selected) {
			selectText.SetActive (false);
			selectedText.SetActive (true);
			// Only the saved choice counts as selected; ItemSelect saves it again.
			ItemSelect ();
		}
		else {
			if (selectedText.activeSelf)
				selectedText.SetActive (false);
		}
		// Interactable is written only when it changes. Example: index 0 of 3 disables prev,
		// enables next and shows "1/3". With a single item, both buttons are disabled and the
		// counter shows "1/1".
		if (index == maxIndex - 1 && nextItemButton.interactable)
			nextItemButton.interactable = false;
		else if (index < maxIndex - 1 && !nextItemButton.interactable)
			nextItemButton.interactable = true;
		if (index == 0 && prevItemButton.interactable)
			prevItemButton.interactable = false;
		else if (index > 0 && !prevItemButton.interactable)
			prevItemButton.interactable = true;
		itemCounterText.text = (index + 1) + "/" + maxIndex;
	}

	public void Levels ()
	{
		menuAnimator.enabled = true;
		menuState = MenuState.Levels;
		menuAnimator.Play ("MainMenu Levels");
		SoundManager.Instance.PlaySfx ("UI Click", 1f, 1f, 0f, false);
	}

	public void UserCreated ()
	{
		menuAnimator.enabled = true;
		menuState = MenuState.UserCreated;
		menuAnimator.Play ("MainMenu UserCreated");
		SoundManager.Instance.PlaySfx ("UI Click", 1f, 1f, 0f, false);
		SoundManager.Instance.ChangeSnapshot ("MusicLowpass2", 0.5f);
		StarsScore.Instance.AnimateHide ();
		SceneToScene.lastMenuAnimationName = "MainMenu UserCreated F";
		SceneToScene.menuState = menuState;
	}

	public void Easy ()
	{
		menuAnimator.enabled = true;
		menuState = MenuState.Easy;
		menuAnimator.Play ("MainMenu Easy");
		SoundManager.Instance.PlaySfx ("UI Click", 1f, 1f, 0f, false);
		SceneToScene.lastMenuAnimationName = "MainMenu Easy F";
		SceneToScene.menuState = menuState;
	}

	public void Medium ()
	{
		menuAnimator.enabled = true;
		menuState = MenuState.Medium;
		menuAnimator.Play ("MainMenu Medium");
		SoundManager.Instance.PlaySfx ("UI Click", 1f, 1f, 0f, false);
		SceneToScene.lastMenuAnimationName = "MainMenu Medium F";
		SceneToScene.menuState = menuState;
	}

	public void Hard ()
	{
		menuAnimator.enabled = true;
		menuState = MenuState.Hard;
		menuAnimator.Play ("MainMenu Hard");
		SoundManager.Instance.PlaySfx ("UI Click", 1f, 1f, 0f, false);
		SceneToScene.lastMenuAnimationName = "MainMenu Hard F";
		SceneToScene.menuState = menuState;
	}

	/// <summary>
	/// Toggles the add panel from its current state; on the customization screen it uses the
	/// bike-screen versions of the animations. In any other panel state it only plays the click.
	/// </summary>
	public void AddPanel ()
	{
		if (menuState == MenuState.Customize)
		{
			if (StarsScore.Instance.addPanelState == StarsScore.PanelState.Closed)
			{
				StarsScore.Instance.AnimateBikeOpenAddPanel ();
				menuAnimator.Play ("MainMenu Bike AddPanel");
			} else if (StarsScore.Instance.addPanelState == StarsScore.PanelState.Opened)
			{
				StarsScore.Instance.AnimateBikeCloseAddPanel ();
				menuAnimator.Play ("MainMenu Bike AddPanel Back");
			}
		}
		else
		{
			if (StarsScore.Instance.addPanelState == StarsScore.PanelState.Closed)
				StarsScore.Instance.AnimateOpenAddPanel ();
			else if (StarsScore.Instance.addPanelState == StarsScore.PanelState.Opened)
				StarsScore.Instance.AnimateCloseAddPanel ();
		}
		SoundManager.Instance.PlaySfx ("UI Click", 1f, 1f, 0f, false);
	}

	/// <summary>
	/// Toggles the buy button between shown and hidden, depending on its current state.
	/// </summary>
	public void BuyButton ()
	{
		SoundManager.Instance.PlaySfx ("UI Click", 1f, 1f, 0f, false);
		if (StarsScore.Instance.buyButtonState == StarsScore.PanelState.Closed)
			StarsScore.Instance.AnimateBuyButtonShow ();
		else if (StarsScore.Instance.buyButtonState == StarsScore.PanelState.Opened)
			StarsScore.Instance.AnimateBuyButtonHide ();
	}

	/// <summary>
	/// Maps each screen to its parent: Home and Exit toggle between each other, Play, Editor and
	/// Settings go to Home, About goes to Settings, Customize, Levels and UserCreated go to Play,
	/// and Easy, Medium and Hard go to Levels. The back click plays in every case, even when
	/// Customize ignores the press during a swap.
	/// </summary>
	public void Back()
	{
		if (menuState == MenuState.Home)
		{
			menuAnimator.enabled = true;
			menuState = MenuState.Exit;
			menuAnimator.Play ("MainMenu Exit");
		}
		else if (menuState == MenuState.Exit)
		{
			menuAnimator.enabled = true;
			menuState = MenuState.Home;
			menuAnimator.Play ("MainMenu Exit Back");
		}
		else if (menuState == MenuState.Play)
		{
			menuAnimator.enabled = true;
			menuState = MenuState.Home;
			menuAnimator.Play ("MainMenu Play Back");
		}
		else if (menuState == MenuState.Editor)
		{
			menuAnimator.enabled = true;
			menuState = MenuState.Home;
			menuAnimator.Play ("MainMenu Editor Back");
		}
		else if (menuState == MenuState.Settings)
		{
			menuAnimator.enabled = true;
			menuState = MenuState.Home;
			menuAnimator.Play ("MainMenu Settings Back");
		}
		else if (menuState == MenuState.About)
		{
			menuAnimator.enabled = true;
			menuState = MenuState.Settings;
			menuAnimator.Play ("MainMenu About Back");
		}
		else if (menuState == MenuState.Customize)
		{
			// Leaving customization drops everything that was browsed but not equipped: each
			// category whose browse index differs from its saved "Current" key is swapped back.
			// customizationState is set to each category in turn so that SwitchItem takes that
			// branch, then the original tab is restored.
			if (matPropertyCoroutine == null)
			{
				menuAnimator.enabled = true;
				camAnimator.CrossFade ("MenuCamera Idle", 0.05f);
				menuState = MenuState.Play;
				menuAnimator.Play ("MainMenu Bike Back");
				StarsScore.Instance.AnimateBikeBack ();
				timeScaleCoroutine = StartCoroutine (LerpTimeScale (1f, 1f));

				CustomizationState currentCustomizationState = customizationState;
				customizationState = CustomizationState.Bike;
				int currentBikeIndex = PlayerPrefs.GetInt ("CurrentBike");
				if (currentBikeIndex != bikeIndex) {
					bikeIndex = currentBikeIndex;
					matPropertyCoroutine = StartCoroutine (SwitchItem (bikeIndex));
				}
				customizationState = CustomizationState.Helmet;
				int currentHelmetIndex = PlayerPrefs.GetInt ("CurrentHelmet");
				if (currentHelmetIndex != helmetIndex) {
					helmetIndex = currentHelmetIndex;
					matPropertyCoroutine = StartCoroutine (SwitchItem (helmetIndex));
				}
				customizationState = CustomizationState.Wheels;
				// Runs after the bike has been restored, so the wheel key read here belongs to the
				// equipped bike.
				int wheelsIndex = PlayerPrefs.GetInt (bikeIndex + "CurrentWheels");
				if (wheelsIndex != bikes[bikeIndex].itemPartsIndex) {
					bikes [bikeIndex].itemPartsIndex = wheelsIndex;
					matPropertyCoroutine = StartCoroutine (SwitchItem (bikes[bikeIndex].itemPartsIndex));
				}
				customizationState = CustomizationState.UpperBody;
				int currentUpBodyIndex = PlayerPrefs.GetInt ("CurrentUpBody");
				if (currentUpBodyIndex != upBodyIndex) {
					upBodyIndex = currentUpBodyIndex;
					matPropertyCoroutine = StartCoroutine (SwitchItem (upBodyIndex));
				}
				customizationState = CustomizationState.LowerBody;
				int currentLowBodyIndex = PlayerPrefs.GetInt ("CurrentLowBody");
				if (currentLowBodyIndex != lowBodyIndex) {
					lowBodyIndex = currentLowBodyIndex;
					matPropertyCoroutine = StartCoroutine (SwitchItem (lowBodyIndex));
				}
				customizationState = currentCustomizationState;
			}
		}
		else if (menuState == MenuState.Levels)
		{
			menuAnimator.enabled = true;
			menuState = MenuState.Play;
			menuAnimator.Play ("MainMenu Levels Back");
		}
		else if (menuState == MenuState.UserCreated)
		{
			menuAnimator.enabled = true;
			menuState = MenuState.Play;
			menuAnimator.Play ("MainMenu UserCreated Back");
			SoundManager.Instance.ChangeSnapshot ("Default", 1f);
			StarsScore.Instance.AnimateShowSlow ();
		}
		else if (menuState == MenuState.Easy)
		{
			menuAnimator.enabled = true;
			menuState = MenuState.Levels;
			menuAnimator.Play ("MainMenu Easy Back");
		}
		else if (menuState == MenuState.Medium)
		{
			menuAnimator.enabled = true;
			menuState = MenuState.Levels;
			menuAnimator.Play ("MainMenu Medium Back");
		}
		else if (menuState == MenuState.Hard)
		{
			menuAnimator.enabled = true;
			menuState = MenuState.Levels;
			menuAnimator.Play ("MainMenu Hard Back");
		}
		SoundManager.Instance.PlaySfx ("UI Click Back", 1f, 1f, 0f, false);
	}

	/// <summary>
	/// Lets animation events or other objects turn the menu animator on or off.
	/// </summary>
	public void SetMenuAnimator (bool state)
	{
		menuAnimator.enabled = state;
	}

	// Editor
	public void AddLevel ()
	{
		Debug.Log ("AddLevel");

		// LevelFileManager creates a new level file, and the editor scene opens that file from
		// disk rather than from Resources.
		string fileName = LevelFileManager.Instance.CreateLevel (); 
		LoadLevel ("Editor", false, fileName);
	}

	/// <summary>
	/// Only stores the row and shows the confirmation; nothing is deleted until DeleteYes.
	/// </summary>
	public void DeleteLevel (Transform t)
	{
		Debug.Log ("DeleteLevel");
		levelElementDelete = t;
		menuAnimator.enabled = true;
		menuAnimator.Play ("MainMenu Editor Delete");
		SoundManager.Instance.PlaySfx ("UI Click", 1f, 1f, 0f, false);
	}

	public void DeleteYes ()
	{
		Debug.Log ("DeleteYes");
		levelsEditorList.DeleteLevel (levelElementDelete);
		menuAnimator.enabled = true;
		menuAnimator.Play ("MainMenu Editor Delete Back");
		SoundManager.Instance.PlaySfx ("UI Click", 1f, 1f, 0f, false);
	}

	public void DeleteNo ()
	{
		Debug.Log ("DeleteNo");
		menuAnimator.enabled = true;
		menuAnimator.Play ("MainMenu Editor Delete Back");
		SoundManager.Instance.PlaySfx ("UI Click Back", 1f, 1f, 0f, false);
	}



	// Settings
	public void Reset ()
	{
		menuAnimator.enabled = true;
		menuAnimator.Play ("MainMenu Reset");
		SoundManager.Instance.PlaySfx ("UI Click", 1f, 1f, 0f, false);
	}

	/// <summary>
	/// PlayerPrefs.DeleteAll erases every saved key, not only shop data. The star score and level
	/// lists are then refreshed, and SetUpItems writes the default keys again.
	/// </summary>
	public void ResetYes ()
	{
		Debug.Log ("Yes");
		menuAnimator.enabled = true;
		menuAnimator.Play ("MainMenu Reset Back");
		PlayerPrefs.DeleteAll ();
		StarsScore.Instance.ResetScore ();
		foreach (LevelsList levelList in levelLists)
			levelList.UpdateAllElements ();
		SetUpItems ();

		// After DeleteAll and SetUpItems, every "Current" key is 0. Every bike shows its saved
		// wheels again, and the body, helmet and bike meshes are swapped back, each one setting
		// customizationState first so SwitchItem takes the right branch.
		for (int i = 0; i < bikes.Count; i++)
		{
			// The wheel set shown now is hidden first, so the default set does not appear on top
			// of it.
			foreach (Transform wheelsPart in bikes[i].currentItemParts)
				wheelsPart.gameObject.SetActive (false);
			bikes[i].itemPartsIndex = PlayerPrefs.GetInt (i + "CurrentWheels");
			bikes[i].currentItemParts = bikes[i].itemParts[bikes[i].itemPartsIndex].items;
			foreach (Transform wheelsPart in bikes[i].currentItemParts)
				wheelsPart.gameObject.SetActive (true);
		}
		customizationState = CustomizationState.UpperBody;
		int currentUpBodyIndex = PlayerPrefs.GetInt ("CurrentUpBody");
		if (currentUpBodyIndex != upBodyIndex) {
			upBodyIndex = currentUpBodyIndex;
			matPropertyCoroutine = StartCoroutine (SwitchItem (upBodyIndex));
		}
		customizationState = CustomizationState.LowerBody;
		int currentLowBodyIndex = PlayerPrefs.GetInt ("CurrentLowBody");
		if (currentLowBodyIndex != lowBodyIndex) {
			lowBodyIndex = currentLowBodyIndex;
			matPropertyCoroutine = StartCoroutine (SwitchItem (lowBodyIndex));
		}
		customizationState = CustomizationState.Helmet;
		int currentHelmetIndex = PlayerPrefs.GetInt ("CurrentHelmet");
		if (currentHelmetIndex != helmetIndex) {
			helmetIndex = currentHelmetIndex;
			matPropertyCoroutine = StartCoroutine (SwitchItem (helmetIndex));
		}
		customizationState = CustomizationState.Bike;
		int currentBikeIndex = PlayerPrefs.GetInt ("CurrentBike");
		if (currentBikeIndex != bikeIndex) {
			bikeIndex = currentBikeIndex;
			matPropertyCoroutine = StartCoroutine (SwitchItem (bikeIndex));
		}
		SoundManager.Instance.PlaySfx ("UI Click", 1f, 1f, 0f, false);
		// Set again after DeleteAll so BreakLogo still allows the intro to be skipped after a
		// reset.
		PlayerPrefs.SetInt ("firstStartLOGO", 1);
	}

	public void ResetNo ()
	{
		Debug.Log ("No");
		menuAnimator.enabled = true;
		menuAnimator.Play ("MainMenu Reset Back");
		SoundManager.Instance.PlaySfx ("UI Click Back", 1f, 1f, 0f, false);
	}
		
	public void ToogleHand ()
	{
		Debug.Log ("Toggle Right/Left Hand");
		// Flips between 0 and 1. A missing key reads as 0, so the first toggle stores 1.
		PlayerPrefs.SetInt ("LeftOrRight", 1 - PlayerPrefs.GetInt ("LeftOrRight"));
		SoundManager.Instance.PlaySfx ("UI Click Toggle", 1f, 1f, 0f, false);
	}

	public void ToogleSFX ()
	{
		Debug.Log ("Toggle SFX");
		SoundManager.Instance.ToggleSfxVolume ();
		SoundManager.Instance.PlaySfx ("UI Click Toggle", 1f, 1f, 0f, false);
	}

	public void ToogleMusic ()
	{
		Debug.Log ("Toggle Music");
		SoundManager.Instance.ToggleMusicVolume ();
		SoundManager.Instance.PlaySfx ("UI Click Toggle", 1f, 1f, 0f, false);
	}
		
	public void About ()
	{
		menuAnimator.enabled = true;
		menuState = MenuState.About;
		menuAnimator.Play ("MainMenu About");
		SoundManager.Instance.PlaySfx ("UI Click", 1f, 1f, 0f, false);
	}

	// User levels
	public void OrderNew ()
	{
		// Every list tab is ignored while a download runs.
		if (LevelFileManager.Instance.downloading)
			return;
		userLevelsList.ChangeList (UserLevelsList.CurrentList.New, "");

		SoundManager.Instance.PlaySfx ("UI Click", 1f, 1f, 0f, false);
	}

	public void OrderTop ()
	{
		if (LevelFileManager.Instance.downloading)
			return;
		
		userLevelsList.ChangeList (UserLevelsList.CurrentList.Top, "");

		SoundManager.Instance.PlaySfx ("UI Click", 1f, 1f, 0f, false);
	}

	public void OrderFavourite ()
	{
		if (LevelFileManager.Instance.downloading)
			return;
		
		userLevelsList.ChangeList (UserLevelsList.CurrentList.Favourite, "");

		SoundManager.Instance.PlaySfx ("UI Click", 1f, 1f, 0f, false);
	}

	public void OrderSearch ()
	{
		if (LevelFileManager.Instance.downloading)
			return;
		
		userLevelsList.ChangeList (UserLevelsList.CurrentList.Search, "");

		SoundManager.Instance.PlaySfx ("UI Click", 1f, 1f, 0f, false);
	}

	/// <summary>
	/// Switches to the search list with the typed text as the query; OrderSearch uses an empty
	/// query.
	/// </summary>
	public void Search (InputField inputField)
	{
		if (LevelFileManager.Instance.downloading)
			return;
		Debug.Log (inputField.text);
		userLevelsList.ChangeList (UserLevelsList.CurrentList.Search, inputField.text);

		SoundManager.Instance.PlaySfx ("UI Click", 1f, 1f, 0f, false);
	}

	public void DownloadUserLevel (GameObject levelElement)
	{
		// One download at a time: the tabs stay locked until it has finished in the list it
		// started from.
		if (LevelFileManager.Instance.downloading)
			return;
		// The row's GameObject name must be the level's index in the list as digits; int.Parse
		// throws on any other name.
		userLevelsList.Download (int.Parse (levelElement.name));

		SoundManager.Instance.PlaySfx ("UI Click", 1f, 1f, 0f, false);
	}

	public void ShareUserLevel ()
	{

	}

	/// <summary>
	/// Opens an already listed user level. The id and vote go into SceneToScene for the game scene,
	/// and the file is loaded from disk rather than from Resources.
	/// </summary>
	public void PlayUserLevel (GameObject levelElement)
	{
		if (LevelFileManager.Instance.downloading)
			return;

		int levelIndex = int.Parse (levelElement.name);
		string levelPath = userLevelsList.GetLevelFileName (levelIndex);
		string levelName = userLevelsList.GetLevelName (levelIndex);
		SceneToScene.levelID = userLevelsList.GetLevelID (levelIndex);
		SceneToScene.levelVote = userLevelsList.GetLevelVote (levelIndex);
		SceneToScene.loadFromResources = false;
		LoadLevel ("Game", false, levelPath, levelName);
	}

	/// <summary>
	/// Same as PlayUserLevel, but the file name and level name come from the finished download
	/// instead of the list.
	/// </summary>
	public void PlayUserLevelDownloaded (string fileName, string levelName, int levelIndex)
	{
		SceneToScene.levelID = userLevelsList.GetLevelID (levelIndex);
		SceneToScene.levelVote = userLevelsList.GetLevelVote (levelIndex);
		SceneToScene.loadFromResources = false;
		LoadLevel ("Game", false, fileName, levelName);
	}

	public void GetLevel ()
	{
		StarsScore.Instance.AnimateUpdate ();
		SoundManager.Instance.PlaySfx ("UI Purchase", 1f, 1f, 0f, false);
	}

	/// <summary>
	/// Opens or closes the add panel through AddPanel, which also plays its own click.
	/// </summary>
	public void CantGetLevel ()
	{
		StarsScore.Instance.AnimateCantUpdate ();
		AddPanel ();
		SoundManager.Instance.PlaySfx ("UI CantPurchase", 1f, 1f, 0f, false);
	}

	/// <summary>
	/// The reward itself is handled by AdsController.
	/// </summary>
	public void FreeStarsRewardedVideo ()
	{
		AdsController.Instance.ShowRewardedAd ();
	}

	void Update()
	{
		HardwareButtons ();
	}

	/// <summary>
	/// Escape is handled only once camAnimator is enabled, so it does nothing during the logo
	/// intro.
	/// </summary>
	private void HardwareButtons()
	{
		// Back button on Android.
		if(camAnimator.enabled)
		{
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				Back ();
			}
		}
	}

	/// <summary>
	/// Each screen the menu can be on. Back uses it to choose the parent screen, and it is kept in
	/// SceneToScene across scene loads.
	/// </summary>
	public enum MenuState
	{
		Home,
		Exit,
		Play,
		Editor,
		Settings,
		About,
		Customize,
		Levels,
		UserCreated,
		Easy,
		Medium,
		Hard
	}

	/// <summary>
	/// The order matters: CustomizationStateSwitch casts tab-button integers directly to these
	/// values.
	/// </summary>
	public enum CustomizationState
	{
		Bike,
		Wheels,
		Helmet,
		UpperBody,
		LowerBody
	}
}
