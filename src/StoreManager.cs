/*
 * Links the UI to Android in-app billing. The Buy methods start a purchase for one of four product
 * id strings. Results come back as billing events, which OnEnable subscribes and OnDisable
 * removes. On success, the product id picks the reward: race cash through a GameManager coroutine,
 * or a PlayerPrefs flag that unlocks free driving. Failures and cancellations show text in
 * msgLabel and play sound index 10 through SoundManager. Other scripts reach the scene's single
 * instance through GetInstance.
 */
using System;
using UnityEngine;
using Boo.Lang;
using System.Collections;

[Serializable]
public class StoreManager : MonoBehaviour 
{	
	/// <summary>
	/// Filled on the first GetInstance lookup and cleared in OnApplicationQuit.
	/// </summary>
	private static StoreManager instance = null;
	
	/// <summary>
	/// Optional; when unset, SetMessage does nothing.
	/// </summary>
	public UILabel msgLabel;

	/// <summary>
	/// Each id is used twice: a Buy method sends it to start the purchase, and
	/// purchaseSucceededEvent matches it to grant the reward. Changing a value changes both sides
	/// together.
	/// </summary>
	private static string PROD_500K = "android_4x4_500k";
	private static string PROD_2M = "android_4x4_2m";
	private static string PROD_5M = "android_4x4_5m_d";
	private static string PROD_FREEDRIVE = "android_4x4_freedrive";
	
      

    public virtual void SetMessage ( string msg  ){

		if ( null != msgLabel ){

			// Adding msg to string.Empty turns a null msg into empty label text.
			this.msgLabel.text = ( string.Empty + msg );
		}

	}

	/// <summary>
	/// Each handler added here is removed one for one in OnDisable. A disabled store gets no
	/// billing callbacks, and enabling it again does not add duplicate handlers.
	/// </summary>
	public virtual void OnEnable () {
            // Listen to all billing events

            IABAndroidManager.billingSupportedEvent += new Action<bool>( billingSupportedEvent );
            IABAndroidManager.purchaseSignatureVerifiedEvent += new Action<Hashtable>( purchaseSignatureVerifiedEvent );
            IABAndroidManager.purchaseSignatureVerificationFailedEvent += new Action<Hashtable>( purchaseSignatureVerificationFailedEvent );
            IABAndroidManager.purchaseSucceededEvent += new Action<string, string>( purchaseSucceededEvent );
            IABAndroidManager.purchaseCancelledEvent += new Action<string, string>( purchaseCancelledEvent );
            IABAndroidManager.confirmationFailedEvent += new Action<string, string>( confirmationFailedEvent );
            IABAndroidManager.purchaseRefundedEvent += new Action<string, string>( purchaseRefundedEvent );
            IABAndroidManager.purchaseFailedEvent += new Action<string, string>( purchaseFailedEvent );
            IABAndroidManager.transactionsRestoredEvent += new Action( transactionsRestoredEvent );
            IABAndroidManager.transactionRestoreFailedEvent += new Action<string>( transactionRestoreFailedEvent );

	}

	public virtual void OnDisable () {
            // Remove all event handlers

            IABAndroidManager.billingSupportedEvent -= billingSupportedEvent;
            IABAndroidManager.purchaseSignatureVerifiedEvent -= purchaseSignatureVerifiedEvent;
            IABAndroidManager.purchaseSignatureVerificationFailedEvent -= purchaseSignatureVerificationFailedEvent;
            IABAndroidManager.purchaseSucceededEvent -= purchaseSucceededEvent;
            IABAndroidManager.purchaseCancelledEvent -= purchaseCancelledEvent;
            IABAndroidManager.confirmationFailedEvent -= confirmationFailedEvent;
            IABAndroidManager.purchaseRefundedEvent -= purchaseRefundedEvent;
            IABAndroidManager.purchaseFailedEvent -= purchaseFailedEvent;
            IABAndroidManager.transactionsRestoredEvent -= transactionsRestoredEvent;
            IABAndroidManager.transactionRestoreFailedEvent -= transactionRestoreFailedEvent;

	}
	

	//
    // Event Handlers to Subscribe to =========================================
    //
    // Fired when the in app billing is ready.
    /// <param name="isSupported">
    /// True if In App Billing is available, false otherwise.
    /// </param>
    public virtual void billingSupportedEvent ( bool isSupported  ){

		Debug.Log("billingSupportedEvent: " + isSupported );
		
	}

    // Fired when a purchase receipt is received and the signature is verified.
    /// <param name="payload">
    /// The purchase receipt has (keys: signedData, signature) and the signature has been verified
    /// successfully.
    /// </param>
    public virtual void purchaseSignatureVerifiedEvent ( Hashtable payload  ){

		// Both keys must be present: a missing key gives null from the Hashtable, and ToString
		// then throws.
		string signedData = payload["signedData"].ToString();
		string signature = payload["signature"].ToString();
		Debug.Log("purchaseSignatureVerifiedEvent. signedData: " + signedData + ", signature: " + signature );
		
	}

    // Fired when a purchase receipt is received but the signature verification failed.
    /// <param name="payload">
    /// The purchase receipt has (keys: signedData, signature) and the signature has NOT been verified successfully.
    /// </param>
    public virtual void purchaseSignatureVerificationFailedEvent ( Hashtable payload  ){

		string signedData = payload["signedData"].ToString();
		string signature = payload["signature"].ToString();

		// Sound index 10 is shared by the cancel and failure handlers.
		SoundManager.GetInstance().PlaySound(10);
		SetMessage("Purchase failed. Signature invalid.");
		Debug.Log("purchaseSignatureVerificationFailedEvent. signedData: " + signedData + ", signature: " + signature );
	}

    /// Raised when a billing operation has been completed.
    /// <param name="productId">
    /// The id of the purchased product.
    /// </param>
    /// <param name="developerPayload">
    /// The sent developer payload, or empty if none was passed.
    /// </param>
    public virtual void purchaseSucceededEvent ( string productId , string developerPayload  ){

		Debug.Log("purchaseSucceededEvent: " + productId + ", payload: " + developerPayload );

		// Equals is called on the constant, so a null productId does not throw. An id that matches
		// none of the four branches grants nothing and leaves the message unchanged.
		if ( PROD_500K.Equals(productId) ){

			 AddCash(500000);
			
			SetMessage("$ 500,000 Race Cash received.");

		}else if( PROD_2M.Equals(productId) ){

			 AddCash(2000000);
			
			SetMessage("$ 2,000,000 Race Cash received.");

		}else if( PROD_5M.Equals(productId) ){

			 AddCash(5000000);

			SetMessage("$ 5,000,000 Race Cash received.");

		}else if( PROD_FREEDRIVE.Equals(productId) ){

			// The unlock is stored as a flag set to 1 and saved at once, without going through
			// GameManager.
			PlayerPrefs.SetInt("FREEDRIVE_UNLOCKED", 1);
			PlayerPrefs.Save();
			
			SetMessage("Free Driving unlocked!");
		}
		
	}

	public virtual void AddCash ( int amount  ){
		// Plays sound index 13, then runs GameManager's AddCash coroutine on this component. It
		// stops early if this object is destroyed or its GameObject is deactivated. Example:
		// buying the 500k product calls AddCash(500000).
		SoundManager.GetInstance().PlaySound(13);
		
		this.StartCoroutine_Auto(GameManager.GetInstance().AddCash(amount));
	}
  
    public virtual void purchaseCancelledEvent ( string productId , string developerPayload  ){
		Debug.Log("purchaseCancelledEvent: " + productId + ", payload: " + developerPayload );
		SetMessage("Purchase cancelled.");
		SoundManager.GetInstance().PlaySound(10);

	}
	public virtual void confirmationFailedEvent ( string productId , string developerPayload  ){
		Debug.Log("confirmationFailedEvent: " + productId + ", payload: " + developerPayload );
		SetMessage("Purchase confirmation failed.");
		SoundManager.GetInstance().PlaySound(10);

	}

    
    public virtual void purchaseRefundedEvent ( string productId , string developerPayload  ){

		Debug.Log("purchaseRefundedEvent: " + productId + ", payload: " + developerPayload );
		// Only logs and shows a message; nothing in PlayerPrefs or GameManager changes here.
		SetMessage("Purchase refunded.");
		
	}
   
   
    public virtual void purchaseFailedEvent ( string productId , string developerPayload  ){
		Debug.Log("purchaseFailedEvent: " + productId + ", payload: " + developerPayload );
		SetMessage("Purchase failed.");
		SoundManager.GetInstance().PlaySound(10);

	}
    // Fired when purchase information is returned from Android.
    public virtual void transactionsRestoredEvent (){
		// Only logs; no reward is granted again here.
		Debug.Log("transactionsRestoredEvent");
	}

   
    public virtual void transactionRestoreFailedEvent ( string error  ){

		// Plays the failure sound but, unlike the purchase handlers, shows no message.
		Debug.Log("transactionRestoreFailedEvent: " + error );
		SoundManager.GetInstance().PlaySound(10);

	}

    //
    // End Event Listeners ====================================================
    //
    public virtual void Start () {
        // Set up the public key

        IABAndroid.init( "YOUR_BILLING_PUBLIC_KEY" );

        // Toggles debug output
        IABAndroid.enableLogging(false);

    }
    public virtual void Buy500k (){

		// Each Buy method only starts the purchase; the result arrives later through the events
		// subscribed in OnEnable.
		IABAndroid.purchaseProduct(PROD_500K);
	}
	public virtual void Buy2m (){
		IABAndroid.purchaseProduct(PROD_2M);
	}
	public virtual void Buy5m (){
		IABAndroid.purchaseProduct(PROD_5M);
	}
	public virtual void BuyFreedrive (){
		IABAndroid.purchaseProduct(PROD_FREEDRIVE);
	}

	public static StoreManager GetInstance (){

		// Searches the scene only while nothing is cached. If no instance is found, it logs and
		// returns null, and the next call searches again.
		if ( null == instance ){

			instance = (StoreManager)UnityEngine.Object.FindObjectOfType(typeof(StoreManager));
			if ( null == instance ){

				Debug.Log("Could not locate a StoreManager object. You have to have exactly one instance in the scene.");
			}
		}
		return instance;
	}
	public virtual void OnApplicationQuit () {

		// Dropping the static reference on quit means a later lookup searches the scene again
		// instead of reusing a stale object.
		instance = null;
	}
}
