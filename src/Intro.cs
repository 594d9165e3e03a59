/*
 * Startup GUI state that signs in a user and moves straight on to the menu. Setup reads the saved
 * player names. When there are none it creates a user named "Player1"; otherwise it logs in the
 * first saved name. It then replaces the stack with Menu.
 */
using UnityEngine;

public class Intro : GUIState
{
    public GUISkin skin;
    string[] playerNames;
    UserManager _userManager = null;

    /// <summary>
    /// Finds the UserManager object by name on first access and caches its component.
    /// </summary>
    public UserManager userManager
    {
        get
        {
            if (!_userManager)
            {
                _userManager = GameObject.Find("UserManager").GetComponent<UserManager>();
            }
            return _userManager;
        }
    }

    bool goneToMenu = false;


    private string newCommanderName = "New Commander";

    public override void Setup()
    {
        playerNames = SaveManager.GetPlayerNames();
        newCommanderName = "New Commander";

        if (playerNames.Length == 0)
        {
            newCommanderName = "Player1";
            UserManager.instance.CreateUser(newCommanderName);
        }
        else
        {
            UserManager.instance.Login(playerNames[0]);
        }

        // This runs while Stack is still setting up this state. Intro is popped and Menu pushed
        // before Stack goes on to call Enter on this Intro instance.
        GUIStateManager.ShowState(GUIStateManager.sceneState.Menu);
    }
    public override void Cleanup()
    {
        
    }

    public override void Draw()
    {
        if (!goneToMenu)
        {
            goneToMenu = true;
        }
    }

    public override void OnUpdate()
    {

    }
}
