/*
 * Persistent singleton that loads a provider choice from a downloaded settings file and then shows
 * interstitial and rewarded ads, trying AppLovin first when provider 1 is chosen and falling back
 * to Unity Ads. Awake starts the download, and InitProvider runs only after the settings are read
 * or have failed, so it builds videoOptions late. AppLovin reports through string events handled
 * in onAppLovinEventReceived, which clears load flags, reloads after an ad closes and grants
 * rewards. Unity Ads reports through ShowOptions result callbacks. A rewarded request stores
 * levelNumber and callBack; a levelNumber of -1 means a 3-star reward.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using System;
using System.Collections;
using LitJson;

public class AdsController : MonoBehaviour {
	
	/// <summary>
	/// Receives the level number given to ShowRewardedAd when its reward is granted.
	/// </summary>
	public delegate void Delegate(int index);
	
	private const int UNITY = 0;
	private const int APPLOVIN = 1;
	private const string APPLOVIN_REWARDED = "applovin_rewarded";
	private const float TIME_DELAY = 180f;
	private const float TIME_DELAY_INITIAL = 60f;
	private const int AD_DELAY = 3;
	
	public static AdsController Instance;
	private int levelNumber;
	protected Delegate callBack;
	ShowOptions videoOptions;
	private Action intterstitialAdCallback;
	/// <summary>
	/// Starting at -60 opens HadAd's time gate early: at unscaledTime 121, 121 - (-60) = 181, which
	/// is more than 180.
	/// </summary>
	private float prevAdTime = -TIME_DELAY_INITIAL;
	/// <summary>
	/// Counted down by DecAdDelay. At 0 or below, HadAd ignores the timer, and each shown
	/// interstitial resets it to 3.
	/// </summary>
	private int adDelay = 2;
	/// <summary>
	/// Stays -1 until the settings are processed, so until then the show methods skip AppLovin.
	/// </summary>
	private int adsProvider = -1;
	
	
	/// <summary>
	/// Keep RequestInterstitial and RequestRewarded from starting a second load while one is in
	/// flight. The loaded and failed events clear them.
	/// </summary>
	private bool isApplovinIntLoading = false;
	private bool isApplovinRewLoading = false;
	
	void Awake() {
		if(Instance==null) {
			Debug.Log("AdsController Awake:"+gameObject.name);
			Instance = this;
			// Survives scene loads, and copies in later scenes destroy themselves below.
			DontDestroyOnLoad(gameObject);
			StartCoroutine(LoadSettings());
		} else {
			print("destroy ads controller's object: "+gameObject.name);
			Destroy(gameObject);
		}
	}
		
	IEnumerator LoadSettings() {
		string url = LevelFileManager.url + "settings.json";
		WWW www = new WWW(url);
		yield return www;
		if(string.IsNullOrEmpty(www.error)==false) {
			adsProvider = APPLOVIN;
			Debug.Log("ERROR: "+www.error);
			InitProvider();
		} else {
			ProcessJSON(www.text);
		}
	}
	
	void ProcessJSON(string jsonString) {
		print(jsonString);
		// Any value other than 0 initializes AppLovin, but only 1 makes the show methods try
		// AppLovin before Unity Ads. Settings that can't be read count as a failed download.
		try {
			JsonData jsonData = JsonMapper.ToObject(jsonString);
			adsProvider = (int)jsonData["provider"];
		} catch(Exception e) {
			adsProvider = APPLOVIN;
			Debug.Log("ERROR: "+e.Message);
		}
		print("provider: "+adsProvider);
		InitProvider();
	}
	
	private void InitProvider() {
        videoOptions = new ShowOptions {
            resultCallback = HandleVideoInterstitialAdResult
        };
		if(adsProvider==UNITY) {
		} else {
			// Registers this object by name as the receiver of AppLovin events, which are handled
			// in onAppLovinEventReceived.
			AppLovin.InitializeSdk();
			AppLovin.SetUnityAdListener(gameObject.name);
			// Preloaded directly, so isApplovinIntLoading stays false during this first load.
			AppLovin.PreloadInterstitial();
			
			RequestRewarded();
		}
	}
	
	void onAppLovinEventReceived(string e) {
		print(e);
		// Runs the pending interstitial callback once and clears it, then preloads the next
		// interstitial.
		if(e.Equals("HIDDENINTER")) {
			if(intterstitialAdCallback!=null) {
				intterstitialAdCallback();
				intterstitialAdCallback = null;
			}
			RequestInterstitial();
		} else if(e.Equals("LOADEDINTER")) {
			isApplovinIntLoading = false;
		} else if(e.Equals("LOADINTERFAILED")) {
			isApplovinIntLoading = false;
		} else if(e.Equals("HIDDENREWARDED")) {
			RequestRewarded();
		} else if(e.Equals("LOADEDREWARDED")) {
			isApplovinRewLoading = false;
		} else if(e.Equals("LOADREWARDEDFAILED")) {
			isApplovinRewLoading = false;
		}
		
		// Matched by substring, apart from the chain above. A non-negative level goes to callBack,
		// and a negative one earns 3 stars.
		if(e.Contains("REWARDAPPROVEDINFO")) {
			if(levelNumber>=0) {
				callBack(levelNumber);
			} else {
				StarsScore.Instance.IncreaseStars(3);
			}
		}
	}
	
	private void RequestInterstitial() {
		if(isApplovinIntLoading)
			return;
		isApplovinIntLoading = true;
		AppLovin.PreloadInterstitial();
	}
	
	private void RequestRewarded() {
		if(isApplovinRewLoading)
			return;
		isApplovinRewLoading = true;
		AppLovin.LoadRewardedInterstitial();
	}
		
	public bool HadAd() {
		// Checks only the Unity Ads "video" placement, and only after the counter runs out or more
		// than 180 unscaled seconds have passed since the last interstitial.
		if(adDelay <= 0 || Time.unscaledTime - prevAdTime > TIME_DELAY) {
			return Advertisement.IsReady("video");
		} else {
			return false;
		}
	}
	
	public void DecAdDelay() {
		adDelay--;
	}
	
	public void ShowAdNoBlock() {
		if (Advertisement.IsReady("rewardedVideo")) {
			// Uses the interstitial result handler, so finishing runs only the pending
			// interstitial callback and grants no reward.
			Advertisement.Show("rewardedVideo", videoOptions);
		} else {
		}
	}
	
	/// <summary>
	/// When no ad can be shown, the callback is neither stored nor called, and the timer and
	/// counter keep their values.
	/// </summary>
	public void ShowInterstitialAd(Action callback) {
		bool ok = false;
		if(adsProvider==APPLOVIN) {
			if(AppLovin.HasPreloadedInterstitial()) {
				ok = true;
				AppLovin.ShowInterstitial();
			}
		}
		if(!ok) {
			print("ShowInterstitialAd:"+Advertisement.IsReady("video"));
			if (Advertisement.IsReady("video")) {
				ok = true;
				Advertisement.Show("video", videoOptions);
			}
		}
		if(ok) {
			prevAdTime = Time.unscaledTime;
			adDelay = AD_DELAY;
			intterstitialAdCallback = callback;
		}
	}
	
	/// <summary>
	/// Level and callback are stored only if an ad actually started.
	/// </summary>
	public void ShowRewardedAd(int lvlNumber, Delegate myCallBack){
		bool ok = ShowVideoAd(false);
		if(ok) {
			levelNumber = lvlNumber;
			callBack = myCallBack;
		}
	}
	
	public void ShowRewardedAd() {
		print("Show rewarded ad");
		bool ok = ShowVideoAd(true);
		if(ok) {
			levelNumber = -1;
		}
	}
	
	/// <summary>
	/// star chooses the Unity Ads result handler, while AppLovin rewards come through the event
	/// handler. If AppLovin is not ready, a load is requested and Unity Ads is tried.
	/// </summary>
	private bool ShowVideoAd(bool star) {
		bool ok = false;
		if(adsProvider==APPLOVIN) {
			if(AppLovin.IsIncentInterstitialReady()) {
				ok = true;
				AppLovin.ShowRewardedInterstitial();
			} else {
				RequestRewarded();
			}
		}
		if(!ok) {
			if (Advertisement.IsReady("rewardedVideo")) {
				ShowOptions options;
				if(star) {
					options = new ShowOptions {
			            resultCallback = HandleRewardedAddResult
			        };
				} else {
					options = new ShowOptions {
			            resultCallback = HandleRewardedUnlockResult
			        };
				}
				ok = true;
				Advertisement.Show("rewardedVideo", options);
			}
		}
		return ok;
	}
	
	private void HandleRewardedUnlockResult(ShowResult result) {
		switch (result) {
		case ShowResult.Finished:
			Debug.Log ("The ad was successfully shown.");
			callBack(levelNumber);
			break;
		case ShowResult.Skipped:
			Debug.Log ("The ad was skipped before reaching the end.");
			break;
		case ShowResult.Failed:
			Debug.Log ("The ad failed to be shown.");
			break;
		}
		// Reset to 0 after every result, whether finished, skipped or failed.
		levelNumber = 0;
	}
	
	private void HandleRewardedAddResult(ShowResult result) {
        switch (result) {
        case ShowResult.Finished:
            Debug.Log ("The ad was successfully shown.");
			StarsScore.Instance.IncreaseStars(3);
            break;
        case ShowResult.Skipped:
            Debug.Log ("The ad was skipped before reaching the end.");
            break;
        case ShowResult.Failed:
            Debug.Log ("The ad failed to be shown.");
            break;
        }
	}
	
	private void HandleVideoInterstitialAdResult(ShowResult result) {
        // Runs before the result switch, so the callback fires for finished, skipped and failed
        // ads alike.
        if(intterstitialAdCallback!=null) {
			intterstitialAdCallback();
			intterstitialAdCallback = null;
		}
        switch (result) {
        case ShowResult.Finished:
            Debug.Log ("The ad was successfully shown.");
            break;
        case ShowResult.Skipped:
            Debug.Log ("The ad was skipped before reaching the end.");
            break;
        case ShowResult.Failed:
            Debug.Log ("The ad failed to be shown.");
            break;
        }
	}
}
