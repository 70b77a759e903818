/*
 * Starts an install-attribution tracking component when the object wakes and reports in-app
 * purchases to it as events. Awake keeps the object across scene loads. Initialize then takes the
 * developer key and app id from mcDeveloperKey and mcAppleAppId, adds a
 * UnitySdkAppsFlyerImplementation component, and initialises it with those values, which must
 * happen before OnInAppDone can track anything.
 */
using UnityEngine;

using DALTETEC.Core;
using SimpleJSON;

public class StrawberryAppsFlyerManager : Manager<StrawberryAppsFlyerManager>
{
	protected static StrawberryAppsFlyerManager instance = null;

	private const string FIRST_SESSION_KEY = "kAppsFlyerFirstSession";
	private const string ID_INAPP_EVENT = "InAppPurchase";
	private const string ID_HACKER_INAPP_EVENT = "WrongInAppPurchase";

	// Game ID's on TorroVex AppsFlyer account.
	public string daltetecDeveloperKey;
	public string mcDeveloperKey;
	
	// To obtain these IDs select your app on iTunes Connect.
	// The app ID is the number after the '/id'.
	public string daltetecAppleAppId;
    public string mcAppleAppId;
	
	public static StrawberryAppsFlyerManager Instance
	{
		get { return Manager<StrawberryAppsFlyerManager>.Get(); }
	}

	AppsFlyerImplementation implementation;
	string developerKey;
	string appleAppId;

	void Awake()
	{
		base.Awake();
		
		DontDestroyOnLoad(gameObject);
		Initialize();
	}
    
	void Initialize()
	{
		SetKeys();
		SetImplementation();

		implementation.Initialize(developerKey, appleAppId);
	}

	void SetKeys()
	{
        developerKey = mcDeveloperKey;
        appleAppId = mcAppleAppId;
        
	}

	void SetImplementation()
	{
		implementation = this.gameObject.AddComponent<UnitySdkAppsFlyerImplementation>();
	}
	
	
	void OnSessionBegin()
	{
	}

	public void OnConversionDataLoaded(string json)
	{
	}

    
	public void OnInAppDone(string currencyCode, string expense, bool hackedPurchase)
	{
        // Purchases flagged as hacked go under a separate event name with the expense prefixed, so
        // "0.99" is sent as "value-0.99".
        if (hackedPurchase)
			implementation.TrackEvent(ID_HACKER_INAPP_EVENT, currencyCode, "value-" + expense);
		else
			implementation.TrackEvent(ID_INAPP_EVENT, currencyCode, expense);
	}
}
