/*
 * Initializes Tapjoy on Android and subscribes to its balance-update and points-earned events. It
 * requests the point balance on Start, and again each time the app regains focus once Tapjoy has
 * answered. Earned points are passed negated to GameManager.BuyItem, so an award of points becomes
 * a negative cost. It also opens the offer wall and logs Flurry events for the screen's buttons.
 */
using System;
using UnityEngine;
using Boo.Lang;

[Serializable]
public class TapJoyOfferManager : MonoBehaviour 
{
	private static TapJoyOfferManager instance = null;

	/// <summary>
	/// Set by either Tapjoy callback; until then, regaining focus does not request the balance.
	/// </summary>
	private bool tapJoyInitialized = false;

	public virtual void Start () {
	
		TapjoyAndroid.init("YOUR_TAPJOY_APP_ID", "YOUR_TAPJOY_SECRET_KEY", false);
	
		TapjoyAndroidManager.getUpdatePointsEvent += new Action<int>(  TapPointsReceived );
		TapjoyAndroidManager.earnedTapPointsEvent += new Action<string>( TappointsEarnedEvent );
		Debug.Log("Calling TapjoyAndroid.getTapPoints...");
		TapjoyAndroid.getTapPoints();
        
	}

	public virtual void OnDestroy () {
		// Removes the two handlers added in Start.
		TapjoyAndroidManager.getUpdatePointsEvent -= TapPointsReceived;
		TapjoyAndroidManager.earnedTapPointsEvent -= TappointsEarnedEvent;
	}
	
	public virtual void OnEnable () {
		Debug.Log("########### OnEnable");
	}
	
	public virtual void OnApplicationFocus ( bool focus  ){

		if ( focus && tapJoyInitialized ){

			TapjoyAndroid.getTapPoints();
		}
	}

	public virtual void TapPointsReceived ( int amount  ){

		Debug.Log("########### TapPointsReceived: " + amount );
		tapJoyInitialized = true;
		
	}


	public virtual void TappointsEarnedEvent ( string amountStr  ){
		tapJoyInitialized = true;

		Debug.Log("############################ TappointsEarnedEvent: " + amountStr );

		// Convert.ToInt32 throws on non-numeric text and returns 0 for null. Example: "25" leads
		// to BuyItem(-25).
		int amount = Convert.ToInt32(amountStr);
		
		this.StartCoroutine_Auto(GameManager.GetInstance().BuyItem( -amount ));

	}
	
   
	public virtual void VirtualGoodPurchased (){
		Debug.Log("########### VirtualGoodPurchased");
	}
   


    // Events ------------------------------------------------
	public virtual void ShowOfferwall (){
		
		Debug.Log("########### Show Offerwall TapJoy");
		
		TapjoyAndroid.showOffers();
		
	}
	
	public virtual void FlurryFreeCoinsButton (){
		// Both button loggers use the same event and parameter names and differ only in the value.
		FlurryHelper.LogStringParameter("TapJoyScreen", "Exit Button", "Free Coins Button");
		
	}
	
	public virtual void FlurryNoThanksButton (){
		FlurryHelper.LogStringParameter("TapJoyScreen", "Exit Button", "No Thanks Button");
	}
	
    // Singleton pattern implementation
    public static TapJoyOfferManager GetInstance (){

		if ( null == instance ){

			instance = (TapJoyOfferManager)UnityEngine.Object.FindObjectOfType(typeof(TapJoyOfferManager));
			if ( null == instance ){

				Debug.Log("Could not locate a TapJoyOfferManager object. You have to have exactly one instance in the scene.");
			}
		}
		return instance;
	}
	
	public virtual void OnApplicationQuit () {

		instance = null;
	}
}
