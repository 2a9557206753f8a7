using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using zFrame.Event;

/// <summary>
/// 教程管理器
/// Runs one tutorial at a time on the loaded scene's TutorialUI. It lives on GameStateManager's
/// persistent object, so after each scene load it finds the trigger zones by name.
/// </summary>
public class TutorialManager : MonoBehaviour
{
    [SerializeField] private List<TutorialData> tutorials = new List<TutorialData>();

    /// <summary>
    /// 静态实例
    /// </summary>
    public static TutorialManager Instance { get; private set; }

    /// <summary>
    /// 教程开始事件
    /// </summary>
    public event Action<TutorialData> OnTutorialStartedEvent;

    private TutorialData _currentTutorial;
    private int _currentStepIndex;
    private bool _skipAll = false;
    private TutorialUI _tutorialUI;

    /// <summary>
    /// A duplicate (on a GameStateManager copy about to be destroyed) leaves the first instance in place.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    /// <summary>
    /// Start wires the first scene's zones; every later scene is wired on sceneLoaded.
    /// </summary>
    private void Start()
    {
        SetupTriggerZones();
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        SetupTriggerZones();
    }

    /// <summary>
    /// Adds the trigger component to the zone object named by each collision or interaction tutorial.
    /// </summary>
    private void SetupTriggerZones()
    {
        foreach (TutorialData tutorial in tutorials)
        {
            GameObject zone = string.IsNullOrEmpty(tutorial.triggerZoneName) ? null : GameObject.Find(tutorial.triggerZoneName);
            if (zone == null) continue;

            if (tutorial.triggerType == TutorialTriggerType.OnCollisionEnter)
            {
                zone.AddComponent<TutorialTriggerCollider>().Initialize(tutorial.tutorialId, this);
            }
            else if (tutorial.triggerType == TutorialTriggerType.OnInteraction)
            {
                zone.AddComponent<TutorialTriggerInteractable>().Initialize(tutorial.tutorialId, this);
            }
        }
    }

    /// <summary>
    /// 按ID触发教程
    /// </summary>
    public void TriggerTutorial(string tutorialId)
    {
        TutorialData tutorial = tutorials.Find(t => t.tutorialId == tutorialId);
        if (tutorial == null)
        {
            Debug.LogWarning($"TutorialManager: tutorial '{tutorialId}' not found");
            return;
        }
        TriggerTutorial(tutorial);
    }

    /// <summary>
    /// 触发教程
    /// Starts the tutorial at its first step, replacing one still running.
    /// </summary>
    public void TriggerTutorial(TutorialData tutorial)
    {
        if (_skipAll) return;

        _currentTutorial = tutorial;
        _currentStepIndex = 0;
        OnTutorialStartedEvent?.Invoke(tutorial);

        // Entering the Tutorial state shows the step; already in it, show the new step at once.
        if (GameStateManager.Instance.CurrentState == GameState.Tutorial)
        {
            OnTutorialStateEntered();
        }
        else
        {
            GameStateManager.Instance.EnterTutorialState();
        }
    }

    /// <summary>
    /// GameStateManager calls this on entering the Tutorial state.
    /// </summary>
    public void OnTutorialStateEntered()
    {
        if (_currentTutorial == null) return;
        ShowCurrentStep();
    }

    /// <summary>
    /// 下一步 (TutorialUI.SkipCurrent); after the last step the tutorial completes.
    /// </summary>
    public void NextStep()
    {
        if (_currentTutorial == null) return;
        _currentStepIndex++;
        ShowCurrentStep();
    }

    /// <summary>
    /// 跳过所有教程
    /// Ends a running tutorial and ignores later triggers.
    /// </summary>
    public void SkipAllTutorials()
    {
        _skipAll = true;
        if (_currentTutorial == null) return;

        _currentTutorial = null;
        if (FindTutorialUI() != null) _tutorialUI.Hide();
        GameStateManager.Instance.ExitTutorialState();
    }

    private void ShowCurrentStep()
    {
        if (_currentStepIndex >= _currentTutorial.steps.Count)
        {
            CompleteTutorial();
        }
        else if (FindTutorialUI() != null)
        {
            _tutorialUI.ShowStep(_currentTutorial.steps[_currentStepIndex]);
        }
    }

    private void CompleteTutorial()
    {
        TutorialData tutorial = _currentTutorial;
        _currentTutorial = null;

        if (FindTutorialUI() != null) _tutorialUI.Hide();
        GameStateManager.Instance.ExitTutorialState();

        EventManager.Allocate<TutorialEventArgs>().Config(tutorial.tutorialId, tutorial.steps.Count - 1, tutorial.steps.Count).Invoke();
        if (AnimationEventManager.Instance != null)
        {
            AnimationEventManager.Instance.RequestTutorialCompleteAnimation();
        }
    }

    /// <summary>
    /// The UI belongs to the loaded scene; a destroyed one (after a scene load) is looked up again.
    /// </summary>
    private TutorialUI FindTutorialUI()
    {
        if (_tutorialUI == null)
        {
            _tutorialUI = FindObjectOfType<TutorialUI>();
        }
        return _tutorialUI;
    }
}
