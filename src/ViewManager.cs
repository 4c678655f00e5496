/*
 * Static front end for switching views, with one current view and a back stack. Show hides the
 * current view, optionally pushes it to history, shows the new one, unlocks a locked cursor and
 * raises onViewChanged. ShowLast pops back; with no history, it closes the current view and locks
 * the cursor, unless that view is the main menu. Update maps Escape to going back, or to opening
 * the pause menu during play when no view is open. Execution order -100 runs it ahead of
 * default-order scripts.
 */
using System;
using System.Collections.Generic;
using ELRITRA.Utils;
using UnityEngine;

[DefaultExecutionOrder(-100)]
public class ViewManager : Singleton<ViewManager>
{
    [SerializeField] private List<View> views = new List<View>();
    private readonly Stack<View> history = new Stack<View>();

    public static event Action<View, View> onViewChanged;

    [SerializeField, EditorReadOnly]
    private View currentView = null;

    public static T GetView<T>() where T : View
    {
        // Returns the first registered view of type T, or null.
        for(var i = 0; i < instance.views.Count; i++)
            if(instance.views[i] is T view)
                return view;
        return default;
    }

    public static void Show<T>(bool animate = true, bool remember = true) where T : View
    {
        // With several matches, the last becomes current; earlier ones are pushed onto history
        // when remember is true.
        for(var i = 0; i < instance.views.Count; i++)
            if(instance.views[i] is T)
                Show(instance.views[i], animate, remember);
    }

    public static void Show(View view)
    {
        Show(view, true, true);
    }

    public static void Show(View view, bool animate)
    {
        Show(view, animate, true);
    }

    public static void Show(View view, bool animate, bool remember)
    {
        Debug.Log($"Show(view:{view}, animate:{animate}, remember:{remember})");
        
        // Captured before the switch so listeners receive both old and new views.
        var previousView = instance.currentView;

        if(instance.currentView != null)
        {
            if(remember)
                instance.history.Push(instance.currentView);

            instance.currentView.Hide();
        }

        // A null view just closes the current one and leaves the cursor untouched.
        view?.Show(animate);
        instance.currentView = view;
        
        if(instance.currentView != null && Cursor.lockState == CursorLockMode.Locked)
            Cursor.lockState = CursorLockMode.None;

        onViewChanged?.Invoke(previousView, view);
    }

    public static View GetCurrentView()
    {
        return instance.currentView;
    }

    public static bool HasLastView()
    {
        return instance.history.Count > 0;
    }

    public static void HideAndReset()
    {
        instance.history.Clear();

        if(instance.currentView != null)
        {
            instance.currentView.Hide();
            onViewChanged?.Invoke(instance.currentView, null);
            instance.currentView = null;
        }
        // The cursor is locked even when no view was open.
        Cursor.lockState = CursorLockMode.Locked;
    }

    public static void ShowLast()
    {
        if(instance.history.Count > 0)
        {
            // Going back does not push the current view, so history only shrinks.
            Show(instance.history.Pop(), true, false);
            return;
        }

        // With no history, the main menu stays open.
        if(instance.currentView is MainMenuView)
            return;

        if(instance.currentView != null)
        {
            instance.currentView.Hide();
            onViewChanged?.Invoke(instance.currentView, null);
            instance.currentView = null;
        }
        Cursor.lockState = CursorLockMode.Locked;
    }

    public static void RegisterView(View view)
    {
        // Registering the same view twice throws.
        if(instance.views.Contains(view))
            throw new Exception($"View '{view}' already registered");

        instance.views.Add(view);
    }

    void Update()
    {
        switch(GameManager.gameState)
        {
            case GameState.MainMenu:
            {
                // In the main menu, Escape only goes back when some view is open.
                if(Input.GetKeyDown(KeyCode.Escape) && instance.currentView != null)
                    ShowLast();
                break;
            }

            case GameState.Game:
            {
                if(Input.GetKeyDown(KeyCode.Escape))
                {
                    if(instance.currentView != null)
                        ShowLast();
                    else
                        Show<PauseMenuView>();
                }
                break;
            }
            
            case GameState.Intro:
            case GameState.Cutscene: 
            default: 
            break;
        }
    }
}
