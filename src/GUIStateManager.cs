/*
 * Drives the menu GUI as a stack of GUIState components. There is one state per scene state, taken
 * from child objects whose names match sceneState values. Only the top of the stack receives
 * OnGUI, Update and LateUpdate. Stack cleans up the current top, pushes the new state, and runs
 * its Setup then Enter. Unstack cleans up the popped state and re-enters the one beneath. One
 * static instance serves all the static calls, so they need Awake and Start to have run first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GUIStateManager : MonoBehaviour
{
    public enum sceneState
    {
        Intro,
        Menu,
        MedalRoom,
        CampaignMap,
        ChapterMap,
        SurvivalMap,
        SquadLocker,
        Briefing,
        StarProgressScreen,
        CreditsScreen,
    }

    /// <summary>
    /// Filled in Start from the child objects. A child name that is not a sceneState member makes
    /// Enum.Parse throw, and two children with the same name make Add throw.
    /// </summary>
    private Dictionary<sceneState, GUIState> sceneStates = new Dictionary<sceneState, GUIState>();
    public static sceneState CurrentSceneState
    {
        get { return instance.GetCurrentSceneState(); }
    }

    public sceneState startingState = sceneState.Menu;

    /// <summary>
    /// Static, so it keeps its value across scene loads and lets Start tell a first launch from a
    /// later return to the starting scene.
    /// </summary>
    private static bool alreadyStartedOnce;

    private static GUIStateManager instance = null;

    private Stack<GUIState> stateStack = new Stack<GUIState>();

    /// <summary>
    /// Set to false in Awake; while it is true, the three frame callbacks return at once.
    /// </summary>
    private static bool inGame = false;

    public static void Stack(sceneState pState)
    {
        // The old top is cleaned up but stays on the stack, so Unstack can later re-enter it.
        if (instance.stateStack.Count > 0)
            instance.stateStack.Peek().Cleanup();

        // Throws if no child state was registered for pState.
        GUIState temp = instance.sceneStates[pState];
        instance.stateStack.Push(temp);
        temp.Setup();
        temp.Enter();        
    }

    public static void Unstack()
    {
        // Throws if the stack is empty.
        GUIState temp = instance.stateStack.Pop();
        temp.Cleanup();

        if (instance.stateStack.Count > 0)
            instance.stateStack.Peek().Enter();
    }

    public static int StackHeight()
    {
        return instance.stateStack.Count;
    }

    public static void ShowState(sceneState pState)
    {
        // Only the top state gets Cleanup here. The states below it were already cleaned up by
        // Stack when they were covered, so they are simply discarded.
        if (instance.stateStack.Count > 0)
        {
            GUIState temp = instance.stateStack.Pop();
            temp.Cleanup();
            instance.stateStack.Clear();
        }

        Stack(pState);
    }

    // automatically either pop or stack until desired state on top
    public static void JumpToState(sceneState pState)
    {
        GUIState temp = instance.sceneStates[pState];

        while (instance.stateStack.Count > 0)
        {
            // States above the target are popped without Cleanup. If the target is not on the
            // stack, the whole stack is emptied and the target is pushed through Stack.
            if (instance.stateStack.Peek() != temp)
                instance.stateStack.Pop();
            else // temp @ top of stack
                return;
        }

        Stack(pState);
    }

    public sceneState GetCurrentSceneState()
    {
        if (stateStack.Count > 0)
        {
            // A reverse lookup by value that returns the first key mapped to the top state. Intro
            // is returned when the stack is empty.
            foreach (var v in sceneStates)
            {
                if (v.Value == stateStack.Peek())
                    return v.Key;
            }
        }

        // fallback return statement
        return sceneState.Intro;
    }
    
    void Awake()
    {
        // A second manager destroys its own object, leaving the first instance in charge of the
        // state stack.
        if (instance)
        {
            Destroy(gameObject);
            return;
        }

        inGame = false;
        instance = this;
        // Limits auto-rotation to the two landscape orientations.
        UnityEngine.Screen.autorotateToPortrait = false;
        UnityEngine.Screen.autorotateToPortraitUpsideDown = false;
        UnityEngine.Screen.autorotateToLandscapeLeft = true;
        UnityEngine.Screen.autorotateToLandscapeRight = true;
    }

    void Start()
    {
        foreach (Transform child in transform)
        {
            sceneStates.Add(
                (sceneState)System.Enum.Parse(typeof(sceneState), child.name),
                child.GetComponent<GUIState>());
        }
        Stack(startingState);
               
        // On a return to a starting Intro state after the first start, the stack is replaced with
        // Menu and then rebuilt. A survival campaign adds the survival map when ShowAppStoreText
        // is true; any other campaign adds the campaign map and then the chapter map.
        // NodeTree.TransitionUp runs afterwards.
        if (startingState == sceneState.Intro && alreadyStartedOnce)
        {
            ShowState(GUIStateManager.sceneState.Menu);
            if (LevelManager.currCampaign.isSurvival)
            {
                if (LevelManager.ShowAppStoreText())
                    GUIStateManager.Stack(GUIStateManager.sceneState.SurvivalMap);
            }
            else
            {
                Stack(GUIStateManager.sceneState.CampaignMap);
                Stack(GUIStateManager.sceneState.ChapterMap);
            }
            NodeTree.TransitionUp();
        }
        // Set after the check, so the restore path never runs on the first Start.
        alreadyStartedOnce = true;
    }

    // slightly hacky way of having two different behaviours from the same state, which is needed for the conditional menu screen
    public static void Reset()
    {
        // Clearing the flag makes the next Start with Intro as its starting state behave like a
        // first launch.
        alreadyStartedOnce = false;
    }
    
    void OnGUI()
    {
        if (inGame)
            return;
        
        // Only the top state draws; covered states draw nothing.
        if (stateStack.Count > 0)
            stateStack.Peek().Draw();
    }

    void Update()
    {
        if (inGame)
            return;
        if (stateStack.Count > 0)
            stateStack.Peek().OnUpdate();
    }

    void LateUpdate()
    {
        if (inGame)
            return;

        if (stateStack.Count > 0)
            stateStack.Peek().OnLateUpdate();
    }
}
