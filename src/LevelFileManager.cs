using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public class LevelFileManager : MonoBehaviour
{
	[Serializable]
	public class ServerData
	{
		public d d = new d();

		public m m = new m();
	}

	[Serializable]
	public class m
	{
		public int fuckingUnity;
		public int[] e;

		public string[] s;
	}

	[Serializable]
	public class d
	{
		public int fuckingUnity;

		public int uid;

		public string pass;

		public int u;

		public string tkn;

		public string sid;

		public int pages;

		public int page;

		public int limit;

		public int count;

		public files[] files;

		public List<files> loadedUserLevels = new List<files>();

		public session session = new session();
	}

	[Serializable]
	public class files
	{
		public string level_name;
		public string level_ID;
		public string file_link;
		public string votes_now;
		public int id;
		public string created;
		public string author_id;
		public string filename;
		public float vote;
		public int vote_qty;
		public string filelink;
		public float bestTime;
	}

	[Serializable]
	public class session
	{
		public string key;
	}

	public static LevelFileManager Instance;
	public LevelFileManager.ServerData dataRecieved;
	public UserLevelsList userLevelsList;
	public string path;

	[HideInInspector]
	public bool downloading;
	public string downloadingLevelName;
	public int downloadingLevelIndex;

	private string PRIVATE_KEY = "PRIVATE_KEY_PLACEHOLDER";

	public List<IEnumerator> downloadCoroutines = new List<IEnumerator>();

	private void Awake()
	{
		Instance = this;
		DontDestroyOnLoad(transform.gameObject);
		if (SceneManager.GetActiveScene().name == "(Additional)FileManager")
		{
			SceneManager.LoadScene(1, LoadSceneMode.Additive);
			SceneManager.sceneLoaded += SceneManager_sceneLoaded;
		}
		path = string.Concat(BinarySaver.pathForDocumentsFile(string.Empty), "/");
		this.dataRecieved = new LevelFileManager.ServerData();
		if (BinarySaver.Exist(path + "player.dat"))
		{
			this.dataRecieved.d = (LevelFileManager.d)BinarySaver.Load(path + "player.dat");
			if (string.IsNullOrEmpty(this.dataRecieved.d.pass))
			{
				Debug.Log("Register new player");
				this.PlayerRegister();
			}
			else
			{
				this.PlayerLogin();
			}
		}
		else
		{
			this.PlayerRegister();
		}
	}

	private void SceneManager_sceneLoaded(Scene scene, LoadSceneMode loadMode)
	{
		if (scene.name == "MainMenu")
		{
			userLevelsList = GameObject.Find("MainCanvas").transform.Find("UserCreatedPanel/List").GetComponent<UserLevelsList>();
			for (int i = 0; i < this.dataRecieved.d.loadedUserLevels.Count; i++)
			{
				LevelFileManager.files file = dataRecieved.d.loadedUserLevels[i];
				userLevelsList.AddElement(UserLevelsList.CurrentList.Favourite, file.id, file.level_name, file.vote, file.vote_qty, file.filename, file.created, file.filelink, file.bestTime);
			}
		}
	}

	public void PlayerRegister()
	{
		Debug.Log("Register new player");
		WWWForm form = new WWWForm();
		form.AddField("device-id", SystemInfo.deviceUniqueIdentifier);
		form.AddField("token", this.registerToken(SystemInfo.deviceUniqueIdentifier));
		base.StartCoroutine(this.WaitForWebRequest(url + "player/register", form, "register", 0));
	}

	public void PlayerActivate()
	{
		if (string.IsNullOrEmpty(this.dataRecieved.d.pass))
		{
			Debug.Log("Not Registered");
			// Registration activates and logs in once it has given the pass.
			this.PlayerRegister();
			return;
		}
		else
		{
			Debug.Log("Activate player");
		}
		WWWForm form = new WWWForm();
		form.AddField("device-id", SystemInfo.deviceUniqueIdentifier);
		form.AddField("token", this.activateToken(string.Concat(this.dataRecieved.d.uid, string.Empty), this.dataRecieved.d.pass, SystemInfo.deviceUniqueIdentifier));
		form.AddField("uid", this.dataRecieved.d.uid);
		form.AddField("pass", this.dataRecieved.d.pass);
		base.StartCoroutine(this.WaitForWebRequest(url + "player/activate", form, "activate", 0));
	}

	public void PlayerLogin()
	{
		if (string.IsNullOrEmpty(this.dataRecieved.d.pass))
		{
			Debug.Log("Not Registered");
			// Registration activates and logs in once it has given the pass.
			this.PlayerRegister();
			return;
		}
		else
		{
			Debug.Log("Login player");
		}
		WWWForm form = new WWWForm();
		form.AddField("token", this.loginToken(string.Concat(this.dataRecieved.d.uid, string.Empty), this.dataRecieved.d.pass));
		form.AddField("uid", this.dataRecieved.d.uid);
		form.AddField("pass", this.dataRecieved.d.pass);
		base.StartCoroutine(this.WaitForWebRequest(url + "player/login", form, "login", 0));
	}

	public void LevelList(int page = 1, string searchWord = "")
	{
		Debug.Log("LevelList. logged in: " + !string.IsNullOrEmpty(this.dataRecieved.d.sid));
		if (string.IsNullOrEmpty(this.dataRecieved.d.sid))
		{
			Debug.Log("No Login");
			this.PlayerLogin();
			// The list is asked for once the login has given a session, if its tab is still shown.
			UserLevelsList.CurrentList list = userLevelsList.currentList;
			base.StartCoroutine(this.AfterLogin(() => { if (userLevelsList.currentList == list) LevelList(page, searchWord); }));
			return;
		}
		else
		{
			Debug.Log("Retrieving list");
		}
		userLevelsList.NextPage();

		WWWForm form = new WWWForm();
		string request = string.Empty;
		if (userLevelsList.currentList == UserLevelsList.CurrentList.New)
		{
			form.AddField("token", this.listToken(this.dataRecieved.d.tkn, string.Concat(this.dataRecieved.d.uid, string.Empty)));
			form.AddField("order_by[1][created]", "desc");
			request = "list1";
		}
		else if (userLevelsList.currentList == UserLevelsList.CurrentList.Top)
		{
			form.AddField("token", this.listToken(this.dataRecieved.d.tkn, string.Concat(this.dataRecieved.d.uid, string.Empty)));
			form.AddField("order_by[3][vote]", "desc");
			request = "list2";
		}
		else if (userLevelsList.currentList == UserLevelsList.CurrentList.Search)
		{
			form.AddField("token", this.listToken(this.dataRecieved.d.tkn, string.Concat(this.dataRecieved.d.uid, string.Empty)));
			form.AddField("order_by[3][vote]", "desc");
			form.AddField("search", searchWord.Trim());
			request = "list3";
		}
		Dictionary<string, string> headers = form.headers;
		if (headers != null)
		{
			Debug.Log("Add Cookie to form");
			headers.Add("Cookie", "session=" + this.dataRecieved.d.sid);
		}
		base.StartCoroutine(this.WaitForWebRequest(url + "file/catalog?page=" + page, form, request, 0, headers));
	}

	public void UploadLevel(string levelName)
	{
		if (string.IsNullOrEmpty(this.dataRecieved.d.sid))
		{
			Debug.Log("No Login");
			this.PlayerLogin();
			base.StartCoroutine(this.AfterLogin(() => UploadLevel(levelName)));
			return;
		}
		else
		{
			Debug.Log("Uploading level");
		}
		byte[] binary = BinarySaver.GetBinary(Level.Instance.level);
		WWWForm form = new WWWForm();
		Debug.Log("Bytes len: " + binary.Length);
		form.AddField("level-name", levelName);
		form.AddField("save_as", levelName);
		form.AddField("token", this.uploadToken(this.dataRecieved.d.tkn, string.Concat(this.dataRecieved.d.uid, string.Empty)));
		// Added before the headers are read, so they give the multipart content type.
		form.AddBinaryData("new-level", binary);
		Dictionary<string, string> headers = form.headers;
		if (headers != null)
		{
			Debug.Log("Add Cookie to form");
			headers.Add("Cookie", "session=" + this.dataRecieved.d.sid);
		}
		base.StartCoroutine(this.WaitForWebRequest(url + "file/upload", form, "upload", 0, headers));
	}

	public void DownloadLevel(string link, int levelIndex, int id, string levelName, float vote, int voteCount)
	{
		Debug.Log("Downloading level");
		WWW www = new WWW(url + link);
		downloading = true;
		downloadingLevelName = levelName;
		downloadingLevelIndex = levelIndex;
		IEnumerator download = WaitForDownload(www, link, levelIndex, id, levelName, vote, voteCount);
		downloadCoroutines.Add(download);
		StartCoroutine(download);
	}

	public void VoteLevel(int vote, int id)
	{
		if (string.IsNullOrEmpty(this.dataRecieved.d.sid))
		{
			Debug.Log("No Login");
			this.PlayerLogin();
			base.StartCoroutine(this.AfterLogin(() => VoteLevel(vote, id)));
			return;
		}
		else
		{
			Debug.Log("Voting level");
		}
		WWWForm form = new WWWForm();
		form.AddField("token", this.voteToken(this.dataRecieved.d.tkn, string.Concat(this.dataRecieved.d.uid, string.Empty), string.Concat(id, string.Empty), string.Concat(vote, string.Empty)));
		form.AddField("vote", vote);
		form.AddField("file_id", id);
		Dictionary<string, string> headers = form.headers;
		if (headers != null)
		{
			Debug.Log("Add Cookie to form");
			headers.Add("Cookie", "session=" + this.dataRecieved.d.sid);
		}
		base.StartCoroutine(this.WaitForWebRequest(url + "file/vote", form, "vote", 0, headers));
	}

	private IEnumerator Upload(string uploadUrl, WWWForm form)
	{
		using UnityWebRequest www = UnityWebRequest.Post(uploadUrl, form);
		yield return www.SendWebRequest();
		if (www.isNetworkError || www.isHttpError)
		{
			Debug.Log("" + www.error);
		}
		else
		{
			Debug.Log("Form upload complete!");
			Dictionary<string, string> responseHeaders = www.GetResponseHeaders();
			string headers = string.Empty;
			foreach (KeyValuePair<string, string> keyValuePair in responseHeaders)
			{
				Debug.Log(keyValuePair.Key + " = " + keyValuePair.Value);
				headers = string.Concat(new string[]
				{
					headers,
					keyValuePair.Key,
					" = ",
					keyValuePair.Value,
					"\n"
				});
			}
#if UNITY_EDITOR
			TextEditor textEditor = new TextEditor();
			textEditor.text = headers;
			textEditor.SelectAll();
			textEditor.Copy();
#endif
		}
	}

	/// <summary>
	/// A form's headers are a copy made on each read, so the headers to send, such as the session
	/// cookie, are given here and set on the request.
	/// </summary>
	private IEnumerator WaitForWebRequest(string requestUrl, WWWForm form, string request, int levelIndex = 0, Dictionary<string, string> headers = null)
	{
		using UnityWebRequest www = UnityWebRequest.Post(requestUrl, form);
		if (headers != null)
		{
			foreach (KeyValuePair<string, string> header in headers)
			{
				www.SetRequestHeader(header.Key, header.Value);
			}
		}
		yield return www.SendWebRequest();
		if (www.isNetworkError || www.isHttpError)
		{
			Debug.LogError(string.Concat(new string[]
			{
				"UnityWebRequest Error: ",
				www.error,
				"url",
				www.url
			}));
			// An offline device or a failing server is asked again only after a while.
			yield return new WaitForSeconds(5f);
			if (request == "register")
			{
				this.PlayerRegister();
			}
			else if (request == "activate")
			{
				this.PlayerActivate();
			}
			else if (request == "login")
			{
				Debug.Log("Call login from login error");
				this.PlayerLogin();
			}
		}
		else
		{
			Debug.Log("UnityWebRequest success:" + request);
			string text = www.downloadHandler.text;
#if UNITY_EDITOR
			// Replies carry the pass and session, so only the editor copies them for debugging.
			TextEditor textEditor = new TextEditor();
			textEditor.text = text;
			textEditor.SelectAll();
			textEditor.Copy();
#endif
			if (request != "download")
			{
				LevelFileManager.ServerData tempData = new LevelFileManager.ServerData();
				try
				{
					tempData = JsonUtility.FromJson<LevelFileManager.ServerData>(text);
				}
				catch (Exception e) {
					Debug.Log("This damn error : " + e);
					// A reply that is not the server's JSON ends the request as a failed one.
					if (request == "upload")
					{
						LevelEditor.Instance.LevelNotUploaded();
					}
					yield break;
				}
				Debug.Log("tempData.m.e.Length = " + tempData.m.e.Length);
				if (tempData.m.e.Length != 0)
				{
					if (tempData.m.e.Length != 0)
					{
						for (int i = 0; i < tempData.m.e.Length; i++)
						{
							Debug.Log("error? code=" + tempData.m.e[i]);
							switch (tempData.m.e[i])
							{
							case 0:
								Debug.Log("Call Login from case 0");
								PlayerLogin();
								break;
							case 1:
							case 2:
							case 3:
							case 4:
							case 5:
								Debug.Log("Report a bug! Message : " + tempData.m.e[i]);
								break;
							}
						}
					}
					// An upload answered with an error code is reported to the editor here, since
					// this branch ends the request before the "upload" case below.
					if (request == "upload")
					{
						LevelEditor.Instance.LevelNotUploaded();
					}
					Debug.Log("yield break");
					yield break;
				}
			}
			Debug.Log("switch (request)");
			switch (request)
			{
			case "register":
				JsonUtility.FromJsonOverwrite(text, dataRecieved);
				SaveData();
				PlayerActivate();
				yield break;
			case "activate":
				JsonUtility.FromJsonOverwrite(text, dataRecieved);
				Debug.Log("Call login from activate");
				PlayerLogin();
				yield break;
			case "login":
				JsonUtility.FromJsonOverwrite(text, dataRecieved);
				Debug.Log("login sid received: " + !string.IsNullOrEmpty(dataRecieved.d.sid));
				yield break;
			case "list1":
				JsonUtility.FromJsonOverwrite(text, dataRecieved);
				for (int i = 0; i < this.dataRecieved.d.files.Length; i++)
				{
					LevelFileManager.files file = dataRecieved.d.files[i];
					userLevelsList.AddElement(UserLevelsList.CurrentList.New, file.id, file.level_name, file.vote, file.vote_qty, file.filename, file.created, string.Empty, 0f);
				}
				userLevelsList.UpdateList(UserLevelsList.CurrentList.New, true);
				yield break;
			case "list2":
				JsonUtility.FromJsonOverwrite(text, dataRecieved);
				for (int i = 0; i < this.dataRecieved.d.files.Length; i++)
				{
					LevelFileManager.files file = dataRecieved.d.files[i];
					userLevelsList.AddElement(UserLevelsList.CurrentList.Top, file.id, file.level_name, file.vote, file.vote_qty, file.filename, file.created, string.Empty, 0f);
				}
				userLevelsList.UpdateList(UserLevelsList.CurrentList.Top, true);
				yield break;
			case "list3":
				JsonUtility.FromJsonOverwrite(text, dataRecieved);
				for (int i = 0; i < this.dataRecieved.d.files.Length; i++)
				{
					LevelFileManager.files file = dataRecieved.d.files[i];
					userLevelsList.AddElement(UserLevelsList.CurrentList.Search, file.id, file.level_name, file.vote, file.vote_qty, file.filename, file.created, string.Empty, 0f);
				}
				userLevelsList.UpdateList(UserLevelsList.CurrentList.Search, true);
				yield break;
			case "upload":
				ServerData serverData = JsonUtility.FromJson<ServerData>(text);
				if (serverData.m.e.Length == 0)
				{
					LevelEditor.Instance.LevelUploaded();
				}
				else
				{
					LevelEditor.Instance.LevelNotUploaded();
				}
				yield break;
			case "vote":
				InGameController.Instance.RateSuccessful();
				yield break;
			}
		}
		yield break;
	}

	/// <summary>
	/// Runs a request that needs a session once a login has given one.
	/// </summary>
	private IEnumerator AfterLogin(Action request)
	{
		while (string.IsNullOrEmpty(this.dataRecieved.d.sid))
		{
			yield return null;
		}
		request();
	}

	private IEnumerator WaitForDownload(WWW www, string link, int levelIndex, int id, string levelName, float vote, int voteCount)
	{
		yield return www;
		this.downloading = false;
		if (!string.IsNullOrEmpty(www.error))
		{
			Debug.LogError("WWW Error: " + www.error);
		}
		else
		{
			Level.LevelClass level = (Level.LevelClass)BinarySaver.GetObject(www.bytes);
			// The file stays inside the Download folder whatever name the level carries.
			level.name = System.IO.Path.GetFileName(level.name);
			this.SaveLevel(level, "Download/", string.Empty);
			userLevelsList.DownloadFinished(levelIndex, "Download/" + level.name);
			LevelFileManager.files file = new LevelFileManager.files();
			file.level_name = levelName;
			file.id = id;
			file.filename = link;
			file.vote = vote;
			file.vote_qty = voteCount;
			file.filelink = "Download/" + level.name;
			this.dataRecieved.d.loadedUserLevels.Insert(0, file);
			this.SaveData();
			Menu.Instance.PlayUserLevelDownloaded("Download/" + level.name, this.downloadingLevelName, this.downloadingLevelIndex);
			yield break;
		}
		yield break;
	}

	public void SaveData()
	{
		LevelFileManager.ServerData serverData = new LevelFileManager.ServerData();
		serverData.d.uid = this.dataRecieved.d.uid;
		serverData.d.pass = this.dataRecieved.d.pass;
		serverData.d.loadedUserLevels = dataRecieved.d.loadedUserLevels;
		BinarySaver.Save(serverData.d,this.path + "player.dat");
	}

	public void SaveBestTime(float bestTime, int levelID)
	{
		for (int i = 0; i < dataRecieved.d.loadedUserLevels.Count; i++)
		{
			if (dataRecieved.d.loadedUserLevels[i].id == levelID)
			{
				if (dataRecieved.d.loadedUserLevels[i].bestTime == 0 || dataRecieved.d.loadedUserLevels[i].bestTime > bestTime)
				{
					dataRecieved.d.loadedUserLevels[i].bestTime = bestTime;
				}
				break;
			}
		}
		SaveData();
	}
	

	public void SaveLevel(Level.LevelClass level, string folder = "", string fullPath = "")
	{
		if (!string.IsNullOrEmpty(fullPath))
		{
			BinarySaver.Save(level, fullPath);
		}
		else
		{
			string directory = this.path;
			if (!string.IsNullOrEmpty(folder))
			{
				directory += folder;
			}
			BinarySaver.Save(level, directory + level.name + ".lvl");
			Debug.Log("Level : '" + level.name + ".lvl' saved.");
		}
	}

	public void LoadLevel(string fileName)
	{
		Level.Instance.level = new Level.LevelClass();
		Level.Instance.level = (Level.LevelClass)BinarySaver.Load(this.path + fileName + ".lvl");
		Debug.Log("Level : '" + fileName + ".lvl' loaded.");
	}

	public void LoadResourcesLevel(string fileName = "Levels/Def/default")
	{
		Level.Instance.level = new Level.LevelClass();
		Level.Instance.level = (Level.LevelClass)BinarySaver.LoadResources(fileName);
		Debug.Log("Level : '" + fileName + "' loaded.");
	}

	public void LoadFullPathLevel(string fullPath)
	{
		Level.Instance.level = new Level.LevelClass();
		Level.Instance.level = (Level.LevelClass)BinarySaver.Load(fullPath);
		Debug.Log("Level : '" + fullPath + "' loaded.");
	}

	public string CreateLevel()
	{
		var level = (Level.LevelClass)BinarySaver.LoadResources("Levels/Def/default");
		Debug.Log("Default Level Loaded");
		string locationCode = this.GetLevelLocationCode(level);
		level.name = string.Format("-{0:yyyyMMddhhmmsstt}", DateTime.Now) + locationCode;
		this.SaveLevel(level);
		return level.name;
	}

	public void DeleteLevel(string levelName)
	{
		BinarySaver.Delete(this.path + levelName);
	}

	public void ChangeLevelName(string oldName, string newName)
	{
		BinarySaver.Rename(this.path + oldName + ".lvl", this.path + newName + ".lvl");
	}

	public List<string> GetLevelsInDirectory()
	{
		return BinarySaver.GetFiles(path, "*.lvl");
	}

	public List<string> GetLevelsInResources(string folderPath)
	{
		return BinarySaver.GetTextResources(folderPath);
	}

	public string GetLevelLocationCode(Level.LevelClass level)
	{
		string result = string.Empty;
		switch (level.levelLocation)
		{
		case Level.LevelLocation.Desert:
			result = "D";
			break;
		case Level.LevelLocation.Arctic:
			result = "A";
			break;
		case Level.LevelLocation.Forest:
			result = "F";
			break;
		}
		return result;
	}

	public static string url = "https://api.levels.example/";

	protected string build_token(string[] strings)
	{
		string text = string.Join(this.PRIVATE_KEY, strings);
		foreach (string part in strings)
		{
			text = ComputeHashNoSalt(text + part + this.PRIVATE_KEY, new SHA512Managed());
		}
		text = ComputeHashNoSalt(text + ComputeHashNoSalt(text, new MD5CryptoServiceProvider()), new SHA512Managed());
		text = ComputeHashNoSalt(text + this.PRIVATE_KEY, new SHA512Managed());
		text = ComputeHashNoSalt(text + this.PRIVATE_KEY, new SHA512Managed());
		return text;
	}

	private string registerToken(string deviceID)
	{
		return this.build_token(new string[]
		{
            "REGISTER_SALT_1",
            deviceID,
            "REGISTER_SALT_2",
			"REGISTER_SALT_3"
		});
	}

	private string activateToken(string uid, string pass, string deviceID)
	{
		return this.build_token(new string[]
		{
            "ACTIVATE_SALT_1",
            pass,
            "ACTIVATE_SALT_2",
			"ACTIVATE_SALT_3",
            uid,
            "ACTIVATE_SALT_4",
			"ACTIVATE_SALT_5",
            deviceID,
            "activate"
        });
	}

	private string loginToken(string uid, string pass)
	{
		return this.build_token(new string[]
		{
            "LOGIN_SALT_1",
            uid,
            "LOGIN_SALT_2",
			"LOGIN_SALT_3",
            pass,
            "LOGIN_SALT_4"
        });
	}

	private string listToken(string tkn, string uid)
	{
		return this.build_token(new string[]
		{
            "LIST_SALT_1",
            "browse",
			tkn,
            "catalog",
			uid,
            "LIST_SALT_2"
        });
	}

	private string voteToken(string tkn, string uid, string file_id, string vote)
	{
		return this.build_token(new string[]
		{
            "vote",
            "VOTE_SALT_1",
			tkn,
            "save",
			uid,
            "VOTE_SALT_2",
			file_id,
            "VOTE_SALT_3",
			vote
		});
	}

	private string uploadToken(string tkn, string uid)
	{
		return this.build_token(new string[]
        {
			"file",
			"token",
            tkn,
            "save",
			uid,
            "UPLOAD_SALT"
        });
	}

	public static string ComputeHash(string input, HashAlgorithm algorithm, byte[] salt)
	{
		byte[] bytes = Encoding.UTF8.GetBytes(input);
		byte[] saltedInput = new byte[salt.Length + bytes.Length];
		salt.CopyTo(saltedInput, 0);
		bytes.CopyTo(saltedInput, salt.Length);
		byte[] hash = algorithm.ComputeHash(saltedInput);
		return BitConverter.ToString(hash).Replace("-", string.Empty).ToLower();
	}

	public static string ComputeHashNoSalt(string input, HashAlgorithm algorithm)
	{
		byte[] bytes = Encoding.UTF8.GetBytes(input);
		byte[] hash = algorithm.ComputeHash(bytes);
		return BitConverter.ToString(hash).Replace("-", string.Empty).ToLower();
	}

	public static string ComputeHashNoSalt(byte[] input, HashAlgorithm algorithm)
	{
		byte[] hash = algorithm.ComputeHash(input);
		return BitConverter.ToString(hash);
	}
}
