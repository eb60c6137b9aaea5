/*
 * Wraps the Facebook SDK for the game: it starts the SDK, finishes a login by fetching the user's
 * name and photo, loads the friend list with each friend's photo, sends invites and logs app and
 * purchase events. The state field gates the friends flow, so GetFriends only runs in INITIALIZED
 * and each fetch path sets it back to INITIALIZED when it succeeds or fails. A login completes
 * when both the profile request and the photo request have returned, in either order. They
 * coordinate through the two hasLoaded flags. Friend photos are fetched one at a time through a
 * shared index, and the current user is appended to the list at the end. Logout clears every
 * cached profile and friend value, so the next calls fetch them again.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;
using Selrolor.Playlive.Logging;
using Selrolor.Playlive;
using Facebook.MiniJSON;
using GameAnalyticsSDK;
using TdF.Localization;
using Selrolor.TdF;
using Facebook.Unity;
using Selrolor.CrossPromo.CrossPromoInternal;

/// <summary>
/// Facebook user representation.
/// </summary>
public class FacebookUser {
    
    public string ID;
    public string Name;
    /// <summary>
    /// Stays null until a photo is assigned: GetFriendsPictureCallback sets it for friends, and
    /// IncludeUserOnFriendList copies the cached profile texture for the current user.
    /// </summary>
    public Texture Photo;
    
    public FacebookUser(string _name, string _id){
      Name = _name;
      ID = _id;
    }
}

/// <summary>
/// Handles the Facebook session, friends, profile pictures and app events.
/// </summary>
public class FacebookManager : Singleton<FacebookManager> {

    #region Callbacks
    public delegate void Callback();
    public delegate void ErrorCallback(string error);
    public delegate void FriendsCallback(List<FacebookUser> friends);
    public delegate void LoadPictureCallback(Texture texture);
    #endregion
    
	#region State
    /// <summary>
    /// Only INITIALIZED lets GetFriends proceed and GetAppId return a value. The other states are
    /// set while a request is in flight or a call is running.
    /// </summary>
    private enum FacebookManagerState {
        NOT_INITIALIZED = 0,
        INITIALIZING = 1,
        INITIALIZED = 2,
        LOGGING_IN = 3,
        LOGGING_OUT = 4,
        RETRIEVING_FRIENDS = 5,
                };
    /// <summary>
    /// A new instance starts at NOT_INITIALIZED, the enum's zero value, until Init or an SDK
    /// callback moves it.
    /// </summary>
    private FacebookManagerState state;
    #endregion

    #region UserActions
    /// <summary>
    /// Non-null means logged in. DeserializeJSONProfile fills it, and it only ever holds a "name"
    /// key.
    /// </summary>
    private Dictionary<string, string> profile;
    private Texture profileTexture;
    private Callback loginCallback;
    private ErrorCallback loginErrorCallback;
    private FriendsCallback friendsCallback;
    private ErrorCallback friendsErrorCallback;
    private Callback inviteFriendsCallback;
    #endregion
  
     #region ProfileState
    /// <summary>
    /// Both requests started by OnLoggedIn run at once. Whichever callback finishes second sees the
    /// other flag already true and fires loginCallback.
    /// </summary>
    private bool hasLoadedProfileInfo;  
    private bool hasLoadedProfilePhoto;
    #endregion

    #region Friends
    /// <summary>
    /// Cached result of the last successful friends load, with the current user appended last. It
    /// is null before the first load, after Logout, or after a friend-photo error.
    /// </summary>
    private List<FacebookUser> friends;
    /// <summary>
    /// IDs of friends only, without the current user. InviteFriends passes them as the exclusion
    /// list.
    /// </summary>
    private string[] friendIds;
    /// <summary>
    /// Index into friends of the photo currently being downloaded. It advances only when a non-null
    /// texture arrives.
    /// </summary>
    private int friendPhotosRequestControl;
    #endregion

    #region Public Methods

    /// <summary>
    /// Whether a user profile is loaded.
    /// </summary>
    public bool IsLoggedIn {
        get {
            // Depends on the profile dictionary rather than the SDK token. It turns true only
            // after GetInfoCallback succeeds, and Logout sets it false again.
            return (this.profile != null);
        }
    }

    /// <summary>
    /// Init this instance.
    /// </summary>
    public void Init() {
        // Calling Init when the SDK is already initialized does nothing, so the state is not
        // changed in that case.
        if (!Facebook.Unity.FB.IsInitialized) {
            this.state = FacebookManagerState.INITIALIZING;
            Facebook.Unity.FB.Init(SetInit, OnHideUnity);
        }
    }

    /// <summary>
    /// Starts the profile and photo requests together without waiting for either. Completion is
    /// decided in GetInfoCallback and MyPictureCallback.
    /// </summary>
    public void OnLoggedIn() {
        this.state = FacebookManagerState.INITIALIZED;
        Facebook.Unity.FB.API("/me?fields=id,name", HttpMethod.GET, GetInfoCallback);
        // GetPictureURL("me", 128, 128, null) yields
        // "/me/picture?g&width=128&height=128&redirect=false". This is a Graph path and not a
        // direct image URL.
        this.LoadPicture(GetPictureURL("me", 128, 128, null), MyPictureCallback);
    }
    
    /// <summary>
    /// Logout from FB instance.
    /// </summary>
    /// <param name="callback">Callback.</param>
    public void Logout(Callback callback = null) {

        // The state passes through LOGGING_OUT and back to INITIALIZED within this one synchronous
        // call, so GetFriends is usable again right away.
        this.state = FacebookManagerState.LOGGING_OUT;
        Facebook.Unity.FB.LogOut();
        this.profile = null;
        this.profileTexture = null;  
        this.hasLoadedProfileInfo = false;  
        this.hasLoadedProfilePhoto = false;
        this.friends = null;
        this.friendIds = null;
        this.state = FacebookManagerState.INITIALIZED;

        if (callback != null)
            callback();
    }
    
    /// <summary>
    /// Makes a request for the User friend.
    /// </summary>
    /// <param name="callback">Callback.</param>
    public void GetFriends(FriendsCallback callback, ErrorCallback errorCallback) {
        // A second GetFriends call made while a fetch is running (RETRIEVING_FRIENDS) is rejected
        // with an error rather than queued.
        if (this.state != FacebookManagerState.INITIALIZED) {
            if (errorCallback != null)
                errorCallback("FacebookManager::GetFriends - Wrong state on FacebookManager " + this.state);   
            return;
        }
        
        // These callbacks are overwritten on each call, so only the latest caller is told when an
        // in-flight load finishes.
        this.friendsCallback = callback;
        this.friendsErrorCallback = errorCallback;

        // Once a load succeeds, later calls get the cached list back synchronously with no network
        // request.
        if (this.friends != null) {
            if (this.friendsCallback != null)
                this.friendsCallback(this.friends);
        }
        else {
            this.LoadFriends();
        }
    }

    public string GetUserName() {
        if (profile == null)
            return string.Empty;
        
        return profile["name"];
    }
    
    public string GetUserId(){
        if (this.profile == null)
            return string.Empty;
        // The ID comes from the SDK access token and not from profile, because profile stores only
        // the name.
        return Facebook.Unity.AccessToken.CurrentAccessToken.UserId;
    }

    public string GetAppId() {
        if (this.state != FacebookManagerState.INITIALIZED)
            return string.Empty;
        return Facebook.Unity.FB.AppId;
    }

    public string GetAccessToken() {
        if (profile == null)
            return string.Empty;
        return Facebook.Unity.AccessToken.CurrentAccessToken.TokenString;
    }

    public Texture GetProfilePicture() {
        return this.profileTexture;
    }

    public void InviteFriends(Callback callback) {
        // When not logged in, the callback still fires at once, so a caller waiting on it is not
        // left hanging.
        if (!this.IsLoggedIn) {
            if (callback != null)
                callback();
            return;
        }

        this.inviteFriendsCallback = callback;

        string message = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_FB_INVITE_MSG");
        string title = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_FB_INVITE_TITLE");
        
        Facebook.Unity.FB.AppRequest(
            message: message,
            to: null,
            filters: null,
            excludeIds: this.friendIds,
            maxRecipients: null,
            data: string.Empty,
            title: title,
            callback: FriendCallback
            );
    }
    #endregion

    #region Private Methods


    /// <summary>
    /// The result is ignored, so the invite callback runs whatever the outcome of the request.
    /// </summary>
    private void FriendCallback(IResult result) {
        if (this.inviteFriendsCallback != null)
            this.inviteFriendsCallback();
    }
    
    /// <summary>
    /// Sets the init process.
    /// </summary>
    private void SetInit() {
        this.state = FacebookManagerState.INITIALIZED;
        Facebook.Unity.FB.ActivateApp();

        // Log the Event
        this.LogFacebookEvent("AppOpen", null, -1);
        // The same event name also goes to GameAnalytics. That call is unconditional here, while
        // the Facebook one is gated by GDPR consent inside LogFacebookEvent.
        GameAnalytics.NewDesignEvent("AppOpen");
    }
    /// <summary>
    /// Raises the hide unity event.
    /// </summary>
    /// <param name="isGameShown">If set to <c>true</c> is game shown.</param>
    private void OnHideUnity(bool isGameShown) {
        
    }

    /// <summary>
    /// Loads the friends.
    /// </summary>
    private void LoadFriends() {
        // While in this state, GetFriends rejects new calls until one of the response paths resets
        // it.
        this.state = FacebookManagerState.RETRIEVING_FRIENDS;
        Facebook.Unity.FB.API("/me/friends", HttpMethod.GET, GetFriendsCallback);
    }
    
    /// <summary>
    /// Gets the friends callback.
    /// </summary>
    /// <param name="response">Response.</param>
    private void GetFriendsCallback(IGraphResult response) {

        if (response.Error != null) {
            this.state = FacebookManagerState.INITIALIZED;
            
            if (this.friendsErrorCallback != null)
                this.friendsErrorCallback(response.Error);
            return;
        }
        
        // The expected response holds a "data" list, and each entry is an object with "name" and
        // "id" strings.
        var dict = Json.Deserialize(response.RawResult) as Dictionary<string, object>;
        object data;
        if (dict.TryGetValue("data", out data)) {
            var friendsList = (List<object>)data;

            this.friends = new List<FacebookUser>();
            // Sized to the exact friend count, so control ends equal to friendsList.Count.
            this.friendIds = new string[friendsList.Count];
            int control = 0;
            foreach (Dictionary<string, object> friendsItem in friendsList) {
                FacebookUser friendInfo = new FacebookUser((string)friendsItem["name"], (string)friendsItem["id"]);
                this.friends.Add(friendInfo);
                this.friendIds[control] = friendInfo.ID;
                control++;
            }

            // With friends present, completion is deferred: the photo chain starts at index 0, and
            // GetFriendsPictureCallback reports the result after the last photo.
            if (this.friends.Count > 0) {
                this.friendPhotosRequestControl = 0;
                LoadPicture(GetPictureURL(this.friends[0].ID, 128, 128, null), GetFriendsPictureCallback);
            }
            else {
                
                // With no friends, the list ends up holding only the current user, and friendIds
                // is an empty array.
                IncludeUserOnFriendList();
                
                this.state = FacebookManagerState.INITIALIZED;
                if (this.friendsCallback != null)
                    this.friendsCallback(this.friends);
            }              
        }
        else {
            this.state = FacebookManagerState.INITIALIZED;
            
            if (this.friendsErrorCallback != null)
                this.friendsErrorCallback("Response Wrong Format");
            
            return;
        }
        
        
    }

    private void IncludeUserOnFriendList() {
       // Appended after all friends, so for 3 friends the list has 4 entries while friendIds has
       // 3.
       FacebookUser currentUser = new FacebookUser(this.GetUserName(), this.GetUserId());
       currentUser.Photo = this.GetProfilePicture();
       this.friends.Add(currentUser);
    }

    private void GetFriendsPictureCallback(Texture texture) {
        if (texture == null) {
            // A null texture retries the same index without advancing. Only a non-null texture
            // moves the chain forward.
            LoadPicture(GetPictureURL(this.friends[this.friendPhotosRequestControl].ID, 128, 128, null), GetFriendsPictureCallback);
            return;
        }
        this.friends[this.friendPhotosRequestControl].Photo = texture;
        this.friendPhotosRequestControl++;

        // With 2 friends the index goes 0, 1, 2. At 2 the condition fails, the chain stops and the
        // user is appended.
        if (this.friendPhotosRequestControl < this.friends.Count) {
            LoadPicture(GetPictureURL(this.friends[this.friendPhotosRequestControl].ID, 128, 128, null), GetFriendsPictureCallback);
            return;
        }
        
        // The current user is added only after the loop, so it is never part of the photo chain.
        // Its photo is the cached profile texture instead.
        IncludeUserOnFriendList();
        
        this.state = FacebookManagerState.INITIALIZED;
        if (this.friendsCallback != null)
                this.friendsCallback(this.friends);
    }
    
    /// <summary>
    /// Handle user fetch callback.
    /// </summary>
    /// <param name="result">Response.</param>
    private void GetInfoCallback(IGraphResult result) {
        // State is not reset here. OnLoggedIn already set INITIALIZED before starting this
        // request.
        if (result.Error != null) {
            // Failure is reported to the login caller instead of being retried.
            if (loginErrorCallback != null)
                loginErrorCallback(result.Error);
            return;
        }
        
        // Replacing profile is what makes IsLoggedIn true, even if the photo has not arrived yet.
        this.profile = DeserializeJSONProfile(result.RawResult);
        this.hasLoadedProfileInfo = true;
        
        if (this.hasLoadedProfilePhoto) {
            this.state = FacebookManagerState.INITIALIZED;
         
            if (loginCallback != null)
                loginCallback();
        }
    }
    
    /// <summary>
    /// My pictures callback.
    /// </summary>
    /// <param name="texture">Texture.</param>
    private void MyPictureCallback(Texture texture) {
        if (texture == null) {
            // Unbounded retry, reached only when the callback receives null.
            LoadPicture(GetPictureURL("me", 128, 128, null), MyPictureCallback);
            return;
        }
        this.profileTexture = texture;
        this.hasLoadedProfilePhoto = true;
        
        // If the info request is still pending, GetInfoCallback will fire loginCallback instead.
        if (this.hasLoadedProfileInfo) {
            this.state = FacebookManagerState.INITIALIZED;
            
            if (loginCallback != null)
                loginCallback();            
        }
    }    

    /// <summary>
    /// Deserializes the JSON profile.
    /// </summary>
    /// <returns>The JSON profile.</returns>
    /// <param name="response">Response.</param>
    private Dictionary<string, string> DeserializeJSONProfile(string response) {
        Dictionary<string,string> profile = new Dictionary<string,string>();

        var dict = Json.Deserialize(response) as Dictionary<string, object>;
        object data;
        // A response without "name" gives an empty dictionary that is still non-null, so
        // IsLoggedIn becomes true.
        if (dict.TryGetValue("name", out data)) {
            profile["name"] = (string)data;
        }

        return profile;
    }
    
    /// <summary>
    /// Loads the profile picture.
    /// </summary>
    /// <param name="facebookId">Facebook identifier.</param>
    /// <param name="callback">Callback.</param>
    /// <remarks>This function connect to FB without the Facebook API.</remarks>
    public void LoadProfilePictureWithoutFacebookAPI(string facebookId, LoadPictureCallback callback) {
        if (!string.IsNullOrEmpty(facebookId)) {
            // Skips the Graph API: the image is downloaded straight from this URL. An empty ID
            // returns without calling the callback.
            string dataUrl = "http://graph.facebook.com/" + facebookId + "/picture?type=normal";
            Coroutiner.StartCoroutine(LoadProfilePicture(dataUrl, callback));
        }
    }

    /// <summary>
    /// Retrieves profile picture data from Facebook.
    /// </summary>
    /// <returns>The profile picture data.</returns>
    /// <param name="dataUrl">Data URL.</param>
    /// <param name="callback">LoadPictureCallback.</param>
    IEnumerator LoadProfilePictureData(string dataUrl, LoadPictureCallback callback) {
        // A two-step download: first a JSON document whose picture.data.url gives the image
        // address, then the image itself.
        UnityEngine.Networking.UnityWebRequest pictureLink = UnityEngine.Networking.UnityWebRequest.Get(dataUrl);
        yield return pictureLink.SendWebRequest();
        
        if (pictureLink.isDone) {
            object response = MiniJSON.JsonDecode(pictureLink.downloadHandler.text);
            
            if (response is Hashtable) {
                Hashtable responseHashtable = response as Hashtable;
                
                Hashtable pictureHashtable = Helpers.GetHashtableValueFromHashtableIfExists(responseHashtable, "picture");
                Hashtable dataHashtable = Helpers.GetHashtableValueFromHashtableIfExists(pictureHashtable, "data");
                
                // The image request is made only when the nested "data" table exists and has a
                // "url" key. Otherwise the callback is never called.
                if (dataHashtable != null && dataHashtable.ContainsKey("url")) {
                    UnityEngine.Networking.UnityWebRequest pictureItself = UnityEngine.Networking.UnityWebRequestTexture.GetTexture(dataHashtable["url"] as string);
                    yield return pictureItself.SendWebRequest();
                    
                    if (pictureItself.isDone) {
                        if (callback != null)
                            callback(((UnityEngine.Networking.DownloadHandlerTexture)pictureItself.downloadHandler).texture);
                    }
                }
            }
        }
        yield return null;
    }
    
    /// <summary>
    /// Load the profile picture.
    /// </summary>
    /// <param name="pictureUrl">Picture URL.</param>
    /// <param name="callback">LoadPictureCallback.</param>
    IEnumerator LoadProfilePicture(string pictureUrl, LoadPictureCallback callback) {
        UnityEngine.Networking.UnityWebRequest pictureItself = UnityEngine.Networking.UnityWebRequestTexture.GetTexture(pictureUrl);
        yield return pictureItself.SendWebRequest();
        
        // The callback runs only on a download without error. On failure the coroutine ends
        // silently and the caller gets nothing.
        if (pictureItself.isDone && pictureItself.error == null) {
            if (callback != null)
                callback(((UnityEngine.Networking.DownloadHandlerTexture)pictureItself.downloadHandler).texture);
        }
        yield return null;
    }
    
    /// <summary>
    /// Gets the picture URL.
    /// </summary>
    /// <returns>The picture URL.</returns>
    /// <param name="facebookID">Facebook identifier.</param>
    /// <param name="width">Width.</param>
    /// <param name="height">Height.</param>
    /// <param name="type">Type.</param>
    string GetPictureURL(string facebookID, int? width = null, int? height = null, string type = null) {
        // Every optional part is prefixed with "&". With only width 50 the result is
        // "/x/picture?g&width=50&redirect=false".
        string url = string.Format("/{0}/picture", facebookID);
        string query = width != null ? "&width=" + width.ToString() : "";
        query += height != null ? "&height=" + height.ToString() : "";
        query += type != null ? "&type=" + type : "";
        query += "&redirect=false";
        
        // Because the redirect flag is always appended, query is never empty and the suffix is
        // always added.
        if (query != "")
            url += ("?g" + query);
        
        return url;
    }

    /// <summary>
    /// Loads the picture enumerator.
    /// </summary>
    /// <returns>The picture enumerator.</returns>
    /// <param name="url">URL.</param>
    /// <param name="callback">Callback.</param>
    IEnumerator LoadPictureEnumerator(string url, LoadPictureCallback callback) {
        // Second step of LoadPicture: it downloads the image from the URL that the Graph response
        // returned.
        UnityEngine.Networking.UnityWebRequest pictureItself = UnityEngine.Networking.UnityWebRequestTexture.GetTexture(url);
        yield return pictureItself.SendWebRequest();
        
        if (pictureItself.isDone && pictureItself.error == null) {
            if (callback != null)
                callback(((UnityEngine.Networking.DownloadHandlerTexture)pictureItself.downloadHandler).texture);
        }
        yield break;
    }
    
    /// <summary>
    /// Loads the picture.
    /// </summary>
    /// <param name="url">URL.</param>
    /// <param name="callback">Callback.</param>
    void LoadPicture(string url, LoadPictureCallback callback) {
        // On a Graph error the callback never runs, so the retry loops in the picture callbacks do
        // not start in that case; the error goes to the friends or login caller instead.
        Facebook.Unity.FB.API(url, HttpMethod.GET, delegate(IGraphResult result) {
            if (result.Error != null) {
                // Method-group delegates compare equal by target and method, so the error path is
                // chosen by which of the two picture callbacks started this request.
                if (callback == GetFriendsPictureCallback) {
                    // Dropping the partial list makes the next GetFriends start a fresh load
                    // instead of returning a list with missing photos.
                    this.friends = null;
                    this.state = FacebookManagerState.INITIALIZED;
                    if (this.friendsErrorCallback != null)
                        this.friendsErrorCallback(result.Error);
                }
                else if (callback == MyPictureCallback && this.loginErrorCallback != null) {
                    this.loginErrorCallback(result.Error);
                }
                return;
            }

            // Because the path asks for redirect=false, the Graph result is JSON, and
            // DeserializePictureURLString takes its data.url for the actual image download.
            string pictureURL = DeserializePictureURLString(result.RawResult);
            StartCoroutine(LoadPictureEnumerator(pictureURL, callback));
        });
    }
    
    /// <summary>
    /// Deserializes the picture URL string.
    /// </summary>
    /// <returns>The picture URL string.</returns>
    /// <param name="response">Response.</param>
    string DeserializePictureURLString(string response) {
        return DeserializePictureURLObject(Json.Deserialize(response));
    }
    
    /// <summary>
    /// Deserializes the picture URL object.
    /// </summary>
    /// <returns>The picture URL object.</returns>
    /// <param name="pictureObj">Picture object.</param>
    string DeserializePictureURLObject(object pictureObj) {
        // Expects a top-level "data" object. If it has no "url" key, null is returned and passed
        // on as the download URL.
        var dict = ((Dictionary<string, object>)pictureObj)["data"] as Dictionary<string, object>;
        object data = null;
        if (dict.TryGetValue("url", out data))
            return (string)data;        
        
        return null;
    }

    /// <summary>
    /// Raises the application pause event.
    /// </summary>
    /// <param name="pauseStatus">If set to <c>true</c> pause status.</param>
    public void OnApplicationPause(bool pauseStatus) {
        // Runs only when the app resumes. If an earlier Init never completed, the SDK is
        // initialized now instead.
        if (!pauseStatus) {
            if (Facebook.Unity.FB.IsInitialized) {
                Facebook.Unity.FB.ActivateApp();
            }
            else {
                //Handle FB.Init
                Init();
            }
        }
    }

    /// <summary>
    /// Log to track purhcases.
    /// </summary>
    /// <param name="amountSpent">Amount spent.</param>
    /// <param name="currencyISO">Currency ISO.</param>
    public void PurchaseMadeAnalytics(float amountSpent, string currencyISO, string iapName) {
        var parameters = new Dictionary<string, object>();
        // Optional parameters
        if (iapName != null) {
            parameters["IAPName"] = iapName;
        }

        // The level is attached only when the game data and player state exist at the time of the
        // purchase.
        if (GameDataManager.Instance != null && GameDataManager.Instance.PlayerStateData != null) {
            parameters["XPLevel"] = GameDataManager.Instance.PlayerStateData.Level;
        }

        // Without a currency code nothing is logged at all, not even the optional parameters.
        if (!string.IsNullOrEmpty(currencyISO)) {
            Facebook.Unity.FB.LogPurchase(amountSpent, currencyISO, parameters);
        }
    }

    /// <summary>
    /// Log event for tutorial completion.
    /// </summary>
    public void LogCompletedTutorialEvent() {
        // Sent only when the player has accepted Facebook under GDPR. Otherwise the call does
        // nothing.
        if (ServiceLocator.Instance.GDPR.IsAccepted(GDPRDependantServices.FACEBOOK)) {
            var parameters = new Dictionary<string, object>();
            parameters["fb_success"] = 1;
            Facebook.Unity.FB.LogAppEvent("fb_mobile_tutorial_completion", null, parameters);
        }
    }

    /// <summary>
    /// Log an event to facebook.
    /// </summary>
    /// <param name="eventName">Event name.</param>
    /// <param name="description">Description parameter.</param>
    /// <param name="level">Level parameter.</param>
    /// <param name="success">Success parameter.</param>
    public void LogFacebookEvent(string eventName, string description = null, int level = -1, bool success = true, float? valueToSum = null) {
        if (ServiceLocator.Instance.GDPR.IsAccepted(GDPRDependantServices.FACEBOOK)) {
            var parameters = new Dictionary<string, object>();
            // Booleans are sent as 1 or 0. LogFacebookEvent("AppOpen", null, -1) sends only
            // fb_success = 1.
            parameters["fb_success"] = success ? 1 : 0;
            if (description != null) {
                parameters["fb_description"] = description;
            }
            // The default level of -1 leaves fb_level out, while level 0 is still sent.
            if (level >= 0) {
                parameters["fb_level"] = level;
            }

            Facebook.Unity.FB.LogAppEvent(eventName, valueToSum, parameters);
        }
    }
    #endregion
}
