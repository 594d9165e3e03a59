using UnityEngine;

/// <summary>
/// This class might be useful if you want to use the Kongregate statistics API,to log player scores.
/// Add a KongregateManager to a GameObject to have a KongregateManager automatically be instantiated
/// </summary>
public class KongregateManager : MonoBehaviour {

  // Singleton instance of KongregateManager
  private static KongregateManager instance = null;

  /// <summary>
  /// Set after the first init attempt whether or not the API answered, so Update calls
  /// InitKongregateAPI at most once.
  /// </summary>
  private bool initialised = false;

  /// <summary>
  /// Returns true if the player is logged in on Kongregate
  /// </summary>
  /// <value><c>true</c> if is logged in; otherwise, <c>false</c>.</value>
  public static bool IsLoggedIn { get { return instance.isLoggedIn; } }
  
  /// <summary>
  /// Returns the username of the player. If the player is not logged in, a guest name is returned.
  /// </summary>
  /// <value> The username. </value>
  public static string Username { get { return instance.username; } }

  /// <summary>
  /// Is the player logged in
  /// </summary>
  [HideInInspector]
  public bool isLoggedIn = false;

  /// <summary>
  /// The player id
  /// </summary>
  [HideInInspector] 
	public string userId = string.Empty;
  
  /// <summary>
  /// The username of the player. This will not be valid unless InitKongregateAPICallback has been invoked.
  /// </summary>
  [HideInInspector] 
	public string username = string.Empty; 
  [HideInInspector] 
  public string gameAuthToken = string.Empty;

  private void Awake() {
    // Check whether an instance of KongregateManager already exists;
    if(instance != null) {
      // The duplicate destroys its whole GameObject, not just this component, so a
      // KongregateManager should sit on a GameObject of its own.
      Destroy(gameObject);
    }
    else {
      // The JavaScript callbacks reach this object through SendMessage on the GameObject named
      // 'KongregateManager', so it has to survive scene loads and keep that name.
      DontDestroyOnLoad(this);
      instance = this;
    }
  }
  
  /// <summary>
  /// Initialises the Kongregate API. This is called on the first Update so as to give the JS and Flash API enough time to become available, otherwise it can hand for some time on slow connections.
  /// </summary>
  private void InitKongregateAPI()
	{
    if (Application.isEditor) 
		{
      // We don't want to eval "jscallback()" because this would error out in a non-Kongregate environment, so instead, invoke the callback method directly.
      InitKongregateAPICallback("1|Guest1000|1234567890");
		} else {
      // Kongregate provides two Application external methods that can be used to invoke JavaScript and ActionScript; ExternalEval and ExternalCall.
      // ExternalCall is used to invoke methods with parameters whereas External eval is just used to directly evaluate a string of JavaScript.

      // This evaluates "kongregateUnitySupport.initAPI('KongregateManager', 'InitKongregateAPICallback')"
      // The initAPI call is asynchronous and invokes the 'KongregateManager.InitKongregateAPICallback' method once the API has loaded up OR immediately if the API is already loaded.
      // InitKongregateAPICallback(info), where info is a string, is invoked with the details of the current player.
      // The string provided is in the format userId|username|gameAuthToken where gameAuthToken is used for authenticating the user and providing the user with any available items from the Kongregate Virtual Goods API.
      Application.ExternalEval("if(typeof(kongregateUnitySupport) != 'undefined'){kongregateUnitySupport.initAPI('KongregateManager', 'InitKongregateAPICallback');};kongregate.services.addEventListener('login', function(){   var services = kongregate.services;   var params=[services.getUserId(), services.getUsername(), services.getGameAuthToken()].join('|');   kongregateUnitySupport.getUnityObject().SendMessage('KongregateManager', 'KongregateUserLoggedInCallback', params);});");
      
      // The above also registers a 'login' listener that sends the new user details to KongregateUserLoggedInCallback.
    }
    // The JavaScript side answers asynchronously, so the fields stay at their defaults until a
    // callback runs.
    initialised = true;
  }
  
  /// <summary>
  /// Autoinitialise the Kongregate API on the first Update
  /// </summary>
  private void Update()
	{
    if (!initialised) {
    	InitKongregateAPI();
	  }
  }
  
  /// <summary>
  /// The static method that can be used from Unity to Submit a statistic
  /// </summary>
  /// <param name="name">The name of the Statistic</param>
  /// <param name="value">The (integer) value of the Statistic</param>
  public static void SubmitStatistic(string name, int value) {
    // We only want to submit statistics if the user is signed in
    if(IsLoggedIn) {
    	// Skipped silently for guests, so scores earned before logging in are not resent
    	// afterwards.
    	Application.ExternalCall("kongregate.stats.submit", name, value);
  }
  }

  /// <summary>
  /// This is the callback method that is invoked under three circumstances.
  /// Case 1 is straightforward and calls the method immediately as we are running the game from the editor where the Kongregate API is not available.
  /// Case 2 is as @see InitKongregateAPI explains - we initialise the Kongregate API, then in the event this player is a guest we add a listener to see when they have logged in.
  /// Case 3 only applies to Case 2 where the player is not logged in when the game is loaded. The event listener we make triggers when the player has become logged in.
  /// </summary>
  /// <param name="userInfo">User info in the format userId|username|gameAuthToken.</param>
  void InitKongregateAPICallback(string userInfo) {
    // Expects exactly three '|'-separated fields; fewer throws IndexOutOfRangeException, and a '|'
    // inside a name would shift the fields. "1|Guest1000|1234567890" gives userId "1", username
    // "Guest1000", token "1234567890".
    string[] parts = userInfo.Split(new string[] {"|"}, System.StringSplitOptions.None);
    userId = parts[0];
    username = parts[1];
    gameAuthToken = parts[2];

    // if they are a guest (so not logged in), register an event listener.
    if(username.ToLower().Contains("guest")) {
      isLoggedIn = false;
      // Each guest init registers another 'login' listener, so KongregateUserLoggedInCallback can
      // run more than once per login.
      Application.ExternalEval("kongregate.services.addEventListener('login', function(){   var services = kongregate.services;   var params=[services.getUserId(), services.getUsername(), services.getGameAuthToken()].join('|');   kongregateUnitySupport.getUnityObject().SendMessage('KongregateManager', 'KongregateUserLoggedInCallback', params);});");
    }
    else {
      isLoggedIn = true;
    }
  }
  
  /// <summary>
  /// This is the callback method that only applies to Case 3 of InitKongregateAPICallback(). This event is invoked when a user logs in and has been initialised.
  /// Note that this event is invoked each time a player logs in, even if they do not logout. This means this method may be called several times for the same login. In this case you may wish to remove any event listeners before invoking.
  /// </summary>
  /// <param name="userInfo">User info in the format userId|username|gameAuthToken.</param>
  void KongregateUserLoggedInCallback(string userInfo) {  
    // Same three-field format as InitKongregateAPICallback; repeated calls just overwrite the same
    // values.
    string[] parts = userInfo.Split(new string[] {"|"}, System.StringSplitOptions.None);
    userId = parts[0];
    username = parts[1];
    gameAuthToken = parts[2];
    isLoggedIn = true; 
  }
}
