/*
 * Drives AdMob and Appodeal banners, interstitials and non-skippable videos from a JSON config
 * fetched over HTTP. Awake keeps the first instance across scenes and runs Init, which reads local
 * keys from Config and starts the request. Ad objects are created and the private enabled_ flags
 * set only when ParseAnswer gets the reply, each gated by its public inspector switch, so earlier
 * show calls reach neither network. The scene-aware show methods consult per-type disabled-scene
 * lists and a persisted counter. SDK callbacks chain fallbacks between formats and networks and
 * raise onInterstitialShow when a full-screen ad closes.
 */
using UnityEngine;
using System.Collections;

using GoogleMobileAds;
using GoogleMobileAds.Api;

using AppodealAds.Unity.Api;
using AppodealAds.Unity.Common;

public class AdsManager : MonoBehaviour, IInterstitialAdListener, IBannerAdListener, INonSkippableVideoAdListener, IRewardedVideoAdListener, IPermissionGrantedListener
{
	public static AdsManager instance;

	public const string version = "1.2";

	public bool tagForChildrenUse;
	/// <summary>
	/// Inspector switches that ParseAnswer checks together with the matching config field before it
	/// turns on each network and format.
	/// </summary>
	public bool enable_admob_banner = true;
	public bool enable_admob_interstitial = true;
	public bool enable_appodeal_banner = true;
	public bool enable_appodeal_interstitial = true;
	public bool enable_appodeal_video = true;

	/// <summary>
	/// Checked only before an AdMob interstitial is shown; while true that show is skipped, not
	/// queued.
	/// </summary>
	public bool isPaused;
    
    /// <summary>
    /// Holds the last accepted remote config; it stays the empty object from Init when the reply
    /// fails to parse or has enabled set to false.
    /// </summary>
    public JSONObject cfg;

    /// <summary>
    /// Set as soon as the reply parses, even if the reply then disables ads, so it marks that the
    /// request finished rather than that ads are on.
    /// </summary>
    public bool isExtConfigLoaded;

	/// <summary>
	/// Indexed by (int)AdsType; ParseAnswer stores each entry as a lowercase list wrapped in commas
	/// so that only whole scene names match.
	/// </summary>
	public string[] disabledScenes = { "", "" };
	private BannerView bannerView;
	private InterstitialAd interstitial;
	private AdRequest adr, adrb;
	private bool loaded_admob_banner;
	private bool loaded_admob_interstitial;
	private bool fail_banner;
	private bool fail_interstitial;
	private bool fail_video;
	private int adCounter;
	/// <summary>
	/// Divisor for the persisted counter in showInterstitial; the remote adCounter field replaces
	/// it, and -1 makes every call qualify.
	/// </summary>
	private int adDelitel = 2;
	private bool enabled_admob_banner, enabled_admob_interstitial;
   	private bool enabled_appodeal_banner, enabled_appodeal_interstitial, enabled_appodeal_video;
   	/// <summary>
   	/// When true, each qualifying showInterstitial picks either the Appodeal interstitial or the
   	/// video at random instead of showing both.
   	/// </summary>
   	private bool mixAppodealFullAds;
   	/// <summary>
   	/// Shared by the AdMob and Appodeal interstitial load callbacks: whichever one runs while this
   	/// is still true shows its ad and clears the flag.
   	/// </summary>
   	private bool showAdmobInterstitialOnLoad = true;
   	private string adMobID1 = "";
   	private string adMobID2 = "";
	private string appKey = "";
	private string testDeviceID = "";
	public delegate void MethodOnInterstitialShow();
	/// <summary>
	/// Raised after an AdMob interstitial, an Appodeal interstitial or an Appodeal video closes,
	/// not when it opens.
	/// </summary>
	public event MethodOnInterstitialShow onInterstitialShow;

	public AdsManager() 
    {
		Debug.Log("call AdsManager");
    }

	void Awake() 
    {
		CUtility.Log("call AdsManager.Awake");
     	// Runs before the singleton check, so a duplicate instance also issues the permission
     	// request before it is destroyed.
     	Appodeal.requestAndroidMPermissions(this);
        if (instance == null) 
        {
			CUtility.Log("AdsManager instance null");
            instance = this;
            DontDestroyOnLoad(gameObject);
			Init();
        } 
        else if (instance != this) 
        {
			CUtility.Log("AdsManager instance != this");
            Destroy(gameObject);
        }
	}

	public void Init()
	{
		Debug.Log("call Init");
		// Starts as an empty object so cfg is non-null before the asynchronous reply arrives.
		cfg = new JSONObject();
		Config.load();
		adMobID1 = Config.get("adMobID1");
		adMobID2 = Config.get("adMobID2");

		appKey = Config.get("AppodealAppKey");
		testDeviceID = Config.get("testDeviceID");
        // Returns at once; the ad setup happens later in ParseAnswer.
        LoadExtConfig();
	}

	public bool checkEnabledAdsForScene(string sceneName, AdsType type)
	{
		Debug.Log("call checkEnabledAdsForScene: " + sceneName);
		bool flag = true;
		// Example: with a stored entry of ",menu,shop," and sceneName "Shop", the search for
		// ",Shop," ignores case, finds it, and the method returns false; the commas keep "Shop"
		// from matching "shop2".
		if (disabledScenes[(int)type].IndexOf("," + sceneName + ",", System.StringComparison.CurrentCultureIgnoreCase) >=0)
		{
			flag = false;
		}

		return flag;
	}

	public void showBannerForScene(string sceneName)
	{
		Debug.Log("call showBannerForScene: " + sceneName );
		Debug.Log("enabled_admob_banner: " + enabled_admob_banner + " enabled_appodeal_banner: " + enabled_appodeal_banner);
		if (checkEnabledAdsForScene(sceneName, AdsType.banner))
		{
			// bannerView exists only after RequestBanner; each call sends a new load using the
			// request built there.
			if (enabled_admob_banner && bannerView != null)
			{	
				bannerView.LoadAd(adrb);
			}

			if (enabled_appodeal_banner) Appodeal.show(Appodeal.BANNER_TOP);
		}
	}

	public void showBanner(bool flag)
	{
		Debug.Log("call showBanner: " + flag);
		if (enabled_admob_banner && bannerView != null)
		{
			// Show and Hide only toggle the existing banner's visibility; nothing is reloaded.
			if (flag) bannerView.Show(); else bannerView.Hide();
		}

		if (enabled_appodeal_banner)
		{
			if (flag) Appodeal.show(Appodeal.BANNER_TOP); else Appodeal.hide(Appodeal.BANNER_TOP);
		}
	}

	public void showInterstitialForScene(string sceneName)
	{
		Debug.Log("call showInterstitialForScene: " + sceneName );
		if (checkEnabledAdsForScene(sceneName, AdsType.interstitial))
		{
			showInterstitial();
		}
	}

	public void showInterstitial()
	{
		Debug.Log("call showInterstitial");

		// The counter persists in PlayerPrefs, starts at 1 on first run, and rises on every call
		// whether or not an ad is shown.
		adCounter = PlayerPrefs.GetInt("adCounter", 1);
		Debug.Log("adCounter: " + adCounter + " adDelitel: " + adDelitel);
		// Example with adDelitel 2: counter 1 gives 1 and nothing is shown, counter 2 gives 0 and
		// ads are shown, so every second call qualifies.
		int flag2 = adCounter % adDelitel;
		if (adDelitel == -1) flag2 = 0;
		Debug.Log("flag2: " + flag2);

		// When AdMob and Appodeal interstitials are both enabled, both are asked to show on the
		// same call.
		if (enabled_admob_interstitial && interstitial != null && flag2 == 0){
			ShowInterstitial2();
		}

		if (enabled_appodeal_interstitial && flag2 == 0)
		{
			Debug.Log("show appodeal interstitial");

			// Random.Range with int bounds excludes the upper bound, so flag is 0 or 1 with equal
			// chance.
			int flag = Random.Range(0, 2);
			Debug.Log("flag: " + flag);

			if (enabled_appodeal_interstitial)
			{
				// Without mixing, the interstitial and the video are both shown on the same call;
				// with mixing, flag 0 picks this one.
				if (!mixAppodealFullAds || (mixAppodealFullAds && flag == 0))
				{
					Debug.Log("show Appodeal.INTERSTITIAL");
					Appodeal.show(Appodeal.INTERSTITIAL);
				}
			}

			if (enabled_appodeal_video)
			{
				if (!mixAppodealFullAds || (mixAppodealFullAds && flag == 1))
				{
					Debug.Log("show Appodeal.NON_SKIPPABLE_VIDEO");
					Appodeal.show(Appodeal.NON_SKIPPABLE_VIDEO);
				}
			}
		}

		PlayerPrefs.SetInt("adCounter", adCounter + 1);
	}

    private void LoadExtConfig()
	{   
		Debug.Log("call LoadExtConfig");
		string s = Config.get("cfgUrl");

		Debug.Log("Load external config from: " + s);
		WWW www = new WWW( s );
		StartCoroutine(WaitForRequest(www, ParseAnswer));
	}

    private IEnumerator  WaitForRequest(WWW www, System.Action<string> callback)
	{
		Debug.Log("call WaitForRequest");
		yield return www;

		// check for errors
		if (www.error == null || www.error == "")
		{
		    // Only a non-empty body reaches the callback; an empty body with no error falls
		    // through to the log below.
		    if (www.text != "")
		    {
		        callback(www.text);
		        yield break;
		    }
		}
		
		Debug.Log("Error: " + www.error);
  	}

    private void ParseAnswer(string s)
	{
        Debug.Log("call ParseAnswer: " + s);
        JSONObject js = null;
        try 
        {
            // Parse errors are caught and logged, and every setting from Init stays in place.
            js = new JSONObject(s, -2, false, false);
        }
        catch( System.Exception ex )
        {
            Debug.Log(ex.Message);
            return;
        }

        isExtConfigLoaded = true;

        if (js == null) {return;}
        // A reply with enabled false keeps all defaults and creates no ad objects; a missing
        // enabled field counts as on.
        if (js.GetField("enabled") != null && !js.GetField("enabled").b) {return;}
        
        cfg = js;

        // testDeviceID and tagForChildrenUse are read before the ad requests below are built,
        // because createAdRequest reads both.
        if (js.GetField("testDeviceID") != null) this.testDeviceID = js.GetField("testDeviceID").str;
        if (js.GetField("adCounter") != null) adDelitel = (int)js.GetField("adCounter").i;
		if (js.GetField("tagForChildrenUse") != null) tagForChildrenUse = js.GetField("tagForChildrenUse").b;

		if (enable_admob_banner && js.GetField("banner").GetField("enabled").b)
		{
			Debug.Log("adMob banner ads enabled!");
			enabled_admob_banner = true;
			// The reply's ad unit ID replaces the one from Config before the banner view is
			// created.
			adMobID1 = js.GetField("banner").GetField("adMobId").str;
			RequestBanner();
			// Example: a disabled value of "Menu,Game" is stored as ",menu,game,"; the view and
			// request are ready, but nothing loads until showBannerForScene.
			if (js.GetField("banner").GetField("disabled") != null) disabledScenes[(int)AdsType.banner] = "," + js.GetField("banner").GetField("disabled").str.ToLower() + ",";
		}

		if (enable_admob_interstitial && js.GetField("interstitial").GetField("enabled").b)
		{
			Debug.Log("adMob interstitial ads enabled!");
			enabled_admob_interstitial = true;
			adMobID2 = js.GetField("interstitial").GetField("adMobId").str;
			if (js.GetField("interstitial").GetField("showOnLoad") != null) showAdmobInterstitialOnLoad = js.GetField("interstitial").GetField("showOnLoad").b;
			// Unlike the banner, the interstitial starts loading at once, so showOnLoad has to be
			// read before this call.
			RequestInterstitial();
			if (js.GetField("interstitial").GetField("disabled") != null) disabledScenes[(int)AdsType.interstitial] = "," + js.GetField("interstitial").GetField("disabled").str.ToLower() + ",";
		}

		if (js.GetField("appodeal").GetField("enabled").b)
		{
			Debug.Log("Appodeal ads enabled!");
			appKey = js.GetField("appodeal").GetField("appKey").str;
			Appodeal.setLogLevel(Appodeal.LogLevel.Debug);

			if (js.GetField("appodeal").GetField("mixFullAds") != null) mixAppodealFullAds = js.GetField("appodeal").GetField("mixFullAds").b;

			if (enable_appodeal_banner && js.GetField("appodeal").GetField("banner").b)
			{
				Debug.Log("Show appodeal banner");
				enabled_appodeal_banner = true;
				Appodeal.setSmartBanners(true);
				Appodeal.setBannerAnimation(true);
				Appodeal.setBannerBackground(false);
		      	Appodeal.muteVideosIfCallsMuted(true);
				// Appodeal is initialized separately for each format the reply enables, each time
				// with the same appKey.
				Appodeal.initialize( appKey, Appodeal.BANNER_TOP );
				Appodeal.setBannerCallbacks(this);
			}

			if (enable_appodeal_interstitial && js.GetField("appodeal").GetField("interstitial").b)
			{
				Debug.Log("Show appodeal interstitial");
				enabled_appodeal_interstitial = true;
				Appodeal.initialize( appKey, Appodeal.INTERSTITIAL );
				Appodeal.setInterstitialCallbacks(this);
			}

			if (enable_appodeal_video && js.GetField("appodeal").GetField("video").b)
			{
				Debug.Log("Show appodeal video");
				enabled_appodeal_video = true;
				Appodeal.initialize( appKey, Appodeal.NON_SKIPPABLE_VIDEO );
				Appodeal.setNonSkippableVideoCallbacks(this);
			}
		}
    }

	private void RequestBanner()
	{
		Debug.Log("call RequestBanner");

		string adUnitId = adMobID1;
		Debug.Log("adUnitId: " + adUnitId);

		this.bannerView = new BannerView(adUnitId, AdSize.SmartBanner, AdPosition.Top);
		
		// Register for ad events.
		this.bannerView.OnAdLoaded += this.HandleAdLoaded;
		this.bannerView.OnAdFailedToLoad += this.HandleAdFailedToLoad;
		this.bannerView.OnAdOpening += this.HandleAdOpened;
		this.bannerView.OnAdClosed += this.HandleAdClosed;
		this.bannerView.OnAdLeavingApplication += this.HandleAdLeftApplication;

		adrb = createAdRequest("banner");
	}

	private void RequestInterstitial()
	{
		Debug.Log("call RequestInterstitial");

		string adUnitId = adMobID2;
		Debug.Log("adUnitId:" + adUnitId);

		// Create an interstitial.
		this.interstitial = new InterstitialAd(adUnitId);
		
		// Register for ad events.
		this.interstitial.OnAdLoaded += this.HandleInterstitialLoaded;
		this.interstitial.OnAdFailedToLoad += this.HandleInterstitialFailedToLoad;
		this.interstitial.OnAdOpening += this.HandleInterstitialOpened;
		this.interstitial.OnAdClosed += this.HandleInterstitialClosed;
		
		adr = createAdRequest("interstitial");

		// Load an interstitial ad.
		this.interstitial.LoadAd(adr);
	}

	private AdRequest createAdRequest(string type)
	{
		Debug.Log("call createAdRequest: " + type);
		// The SIMULATOR test device is always added; the configured device is added only when
		// testDeviceID is non-empty.
		AdRequest.Builder b = new AdRequest.Builder().AddTestDevice("SIMULATOR");
		if (testDeviceID != "") b.AddTestDevice(testDeviceID);

		b.TagForChildDirectedTreatment(tagForChildrenUse);

		return b.Build();
	}

	private void ShowInterstitial2()
	{
		Debug.Log("call admob ShowInterstitial2");
		Debug.Log("interstitial: " + interstitial + " isPaused: " + isPaused);
		// If the ad is not loaded or the game is paused, the show is dropped and nothing retries
		// it later.
		if(interstitial.IsLoaded() && !isPaused) {
	      	print ("Show Interstitial");
	      	interstitial.Show();
	    } else {
	      	print ("Interstitial is not ready yet.");
	    }
	}

	private void ShowInterstitial()
	{
		Debug.Log("call ShowInterstitial");
		StartCoroutine(GoogleShowAdWhenReady());
	}

	private IEnumerator GoogleShowAdWhenReady() 
	{
		Debug.Log("call GoogleShowAdWhenReady");
		// Polls once per frame until the ad loads, then checks isPaused only at that moment.
		while(!interstitial.IsLoaded()) 
		{
		  Debug.Log("wait admon interstitial load");

		  yield return null;
		}

		if (!isPaused) 
		{
			Debug.Log("Show admob interstitial");
			interstitial.Show();
		}
	}

	public string getConnectionType()
	{
		string s = "";
		// Yields "cdn" for carrier data, "wifi" for a local network and an empty string when the
		// network is unreachable.
		if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
		{
			s = "cdn";
		}

		if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
		{
			s = "wifi";
		}

		return s;		
	}

	public void onBannerLoaded(bool isPrecache){
		Debug.Log("Appodeal.onBannerLoaded isPrecache:"+isPrecache);
	}

	public void onBannerFailedToLoad(){
		Debug.Log("Appodeal Banner failed");
		fail_banner = true;
	}

	public void onBannerShown(){
		Debug.Log("Appodeal.onBannerShown");
	}

	public void onBannerClicked(){
		Debug.Log("Appodeal.onBannerClicked");
	}

	public void onInterstitialLoaded(bool isPrecach) 
	{
		Debug.Log("Appodeal.onInterstitialLoaded isPrecach:"+isPrecach);

		if (showAdmobInterstitialOnLoad)
		{
			// Shows the first Appodeal interstitial that loads while the flag is still set, then
			// clears it so later loads wait for showInterstitial.
			Appodeal.show(Appodeal.INTERSTITIAL);
			showAdmobInterstitialOnLoad = false;
		}
	}

	public void onInterstitialFailedToLoad() 
	{
		Debug.Log("Appodeal.onInterstitialFailedToLoad");
		fail_interstitial = true;
		if (!fail_video)
		{
			// Falls back to the non-skippable video unless the video's own load has already
			// failed.
			Appodeal.show(Appodeal.NON_SKIPPABLE_VIDEO);
		}
	}

	public void onInterstitialShown() {
		Debug.Log("Appodeal.onInterstitialShown");
	}

	public void onInterstitialClosed() 
	{
		Debug.Log("Appodeal.onInterstitialClosed");

		if (onInterstitialShow != null) onInterstitialShow();
	}

	public void onInterstitialClicked() {
		Debug.Log("Appodeal.onInterstitialClicked");
	}

	public void onNonSkippableVideoLoaded(){
		Debug.Log("Appodeal NonSkippable Video loaded");
	}

	public void onNonSkippableVideoFailedToLoad(){
		Debug.Log("Appodeal NonSkippable Video failed");
		fail_video = true;
	}

	public void onNonSkippableVideoShown(){
		Debug.Log("Appodeal.onNonSkippableVideoShown");
	}

	public void onNonSkippableVideoClosed(bool isFinished){
		Debug.Log("Appodeal.onNonSkippableVideoClosed isFinished:"+isFinished);
		if (onInterstitialShow != null) onInterstitialShow();
	}

	public void onNonSkippableVideoFinished(){
		Debug.Log("Appodeal.onNonSkippableVideoFinished");
	}

	public void onRewardedVideoLoaded() {
		Debug.Log("Appodeal.onRewardedVideoLoaded");
	}

	public void onRewardedVideoFailedToLoad() {
		Debug.Log("Appodeal.onRewardedVideoFailedToLoad");
	}

	public void onRewardedVideoShown() {
		Debug.Log("Appodeal.onRewardedVideoShown");
	}

	public void onRewardedVideoClosed(bool isFinished) {
		Debug.Log("Appodeal.onRewardedVideoClosed finished:"+isFinished);
	}

	public void onRewardedVideoFinished(int amount, string name) {
		Debug.Log("Appodeal.onRewardedVideoFinished: " + amount + " " + name);
	}

	public void HandleAdLoaded(object sender, System.EventArgs args)
	{
		Debug.Log("admob.HandleAdLoaded args:" + args.ToString());
		loaded_admob_banner = true;
	}

	public void HandleAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
	{
		Debug.Log("admob.HandleAdFailedToLoad msg: " + args.Message);
		loaded_admob_banner = false;
		fail_banner = true;
	}

	public void HandleAdOpened(object sender, System.EventArgs args)
	{
		Debug.Log("admob.HandleAdOpened");
	}

	public void HandleAdClosed(object sender, System.EventArgs args)
	{
		Debug.Log("admob.HandleAdClosed");
	}

	public void HandleAdLeftApplication(object sender, System.EventArgs args)
	{
		Debug.Log("admob.HandleAdLeftApplication");
	}

	public void HandleInterstitialLoaded(object sender, System.EventArgs args)
	{
		Debug.Log("admob HandleInterstitialLoaded showAdmobInterstitialOnLoad:" + showAdmobInterstitialOnLoad);
		loaded_admob_interstitial = true;

		if (showAdmobInterstitialOnLoad)
		{
			ShowInterstitial2();
			showAdmobInterstitialOnLoad = false;
		}
	}

	public void HandleInterstitialFailedToLoad(object sender, AdFailedToLoadEventArgs args)
	{
		Debug.Log("admob HandleInterstitialFailedToLoad msg:" + args.Message);
		loaded_admob_interstitial = false;
		fail_interstitial = true;
		// Falls back to Appodeal, initializing interstitial and video together with the current
		// appKey and registering this object before asking to show either.
		Appodeal.initialize( appKey, Appodeal.NON_SKIPPABLE_VIDEO | Appodeal.INTERSTITIAL );
		Appodeal.setInterstitialCallbacks(this);
		Appodeal.show(Appodeal.NON_SKIPPABLE_VIDEO | Appodeal.INTERSTITIAL);
	}

	public void HandleInterstitialOpened(object sender, System.EventArgs args)
	{
		Debug.Log("admob HandleInterstitialOpened");
	}

	public void HandleInterstitialClosed(object sender, System.EventArgs args)
	{
		Debug.Log("admob HandleInterstitialClosed");
		// Replaces the closed ad with a freshly loaded one; once showAdmobInterstitialOnLoad is
		// cleared, the new ad waits for showInterstitial instead of showing itself.
		RequestInterstitial();
		if (onInterstitialShow != null) onInterstitialShow();
	}

	public void writeExternalStorageResponse(int result)
    {
        // A result of 0 means the permission was granted; any other value is logged as refused.
        if(result == 0)
        {
            Debug.Log("WRITE_EXTERNAL_STORAGE permission granted");
        }
        else
        {
            Debug.Log("WRITE_EXTERNAL_STORAGE permission grant refused");
        }
    }

    public void accessCoarseLocationResponse(int result)
    {
        if(result == 0)
        {
            Debug.Log("ACCESS_COARSE_LOCATION permission granted");
        }
        else
        {
            Debug.Log("ACCESS_COARSE_LOCATION permission grant refused");
        }
    }
}
