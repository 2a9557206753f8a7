/*
 * Holds the single current GameState and turns each actual change into events and side effects.
 * Paused sets timeScale to 0, Playing sets it to 1, and Tutorial notifies the attached
 * TutorialManager. GameManager calls SetState for its game flow, while the pause, resume, restart
 * and menu methods here forward to GameManager, which then calls back into SetState. The object
 * persists across scenes and carries a TutorialManager component, adding one when none is present.
 */
using UnityEngine;
using System;

/// <summary>
/// 游戏状态管理器
/// 管理游戏的整体状态流转
/// </summary>
public class GameStateManager : MonoBehaviour
{
    [SerializeField] private GameState _currentState;

    /// <summary>
    /// 获取当前状态
    /// </summary>
    public GameState CurrentState => _currentState;

    /// <summary>
    /// 静态实例，用于全局访问
    /// </summary>
    public static GameStateManager Instance { get; private set; }

    /// <summary>
    /// 状态改变事件
    /// </summary>
    public event Action<GameState, GameState> OnStateChanged;

    /// <summary>
    /// 游戏失败事件
    /// </summary>
    public event Action OnGameFailed;

    /// <summary>
    /// 游戏胜利事件
    /// </summary>
    public event Action OnGameVictory;

    /// <summary>
    /// 游戏暂停事件
    /// </summary>
    public event Action OnGamePaused;

    /// <summary>
    /// 游戏恢复事件
    /// </summary>
    public event Action OnGameResumed;

    /// <summary>
    /// 教程开始事件
    /// </summary>
    public event Action OnTutorialStarted;

    /// <summary>
    /// 教程结束事件
    /// </summary>
    public event Action OnTutorialEnded;

    // 教程系统引用
    private TutorialManager _tutorialManager;

    private void Awake()
    {
        // The first instance claims Instance and survives scene loads; later copies destroy their
        // GameObject.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }

        // 获取或创建TutorialManager组件
        _tutorialManager = GetComponent<TutorialManager>();
        if (_tutorialManager == null)
        {
            _tutorialManager = gameObject.AddComponent<TutorialManager>();
        }
    }

    /// <summary>
    /// 切换游戏状态
    /// </summary>
    /// <param name="newState">新状态</param>
    public void SetState(GameState newState)
    {
        // Setting the same state returns before any event or timeScale change. Repeating
        // SetState(Playing) therefore does not restore timeScale.
        if (_currentState == newState) return;

        GameState previousState = _currentState;
        _currentState = newState;

        OnStateChanged?.Invoke(previousState, newState);

        // 处理特定状态的逻辑
        switch (newState)
        {
            case GameState.Tutorial:
                OnTutorialStarted?.Invoke();
                _tutorialManager?.OnTutorialStateEntered();
                break;
            case GameState.Failed:
                OnGameFailed?.Invoke();
                break;
            case GameState.Victory:
                OnGameVictory?.Invoke();
                break;
            case GameState.Paused:
                OnGamePaused?.Invoke();
                // timeScale 0 also stalls coroutines that use WaitForSeconds, such as
                // GameManager's retry delay.
                Time.timeScale = 0; // 暂停游戏
                break;
            case GameState.Playing:
                // Resume and tutorial-end are told apart by the previous state. Paused → Playing
                // raises OnGameResumed, Tutorial → Playing raises OnTutorialEnded, and Failed →
                // Playing raises neither.
                if (previousState == GameState.Paused)
                {
                    OnGameResumed?.Invoke();
                }
                else if (previousState == GameState.Tutorial)
                {
                    OnTutorialEnded?.Invoke();
                }
                Time.timeScale = 1; // 恢复游戏
                break;
        }
    }

    /// <summary>
    /// 开始游戏
    /// </summary>
    /// <param name="skipTutorial">是否跳过教程</param>
    public void StartGame(bool skipTutorial = false)
    {
        // Both branches enter Playing first. The skip flag only decides whether the manager skips
        // all tutorials or triggers the one with id GameStart.
        if (skipTutorial)
        {
            SetState(GameState.Playing);
            _tutorialManager?.SkipAllTutorials();
        }
        else
        {
            // 切换到Playing状态，并触发GameStart教程
            SetState(GameState.Playing);
            _tutorialManager?.TriggerTutorial("GameStart");
        }
    }


    /// <summary>
    /// 进入教程状态
    /// </summary>
    public void EnterTutorialState()
    {
        SetState(GameState.Tutorial);
    }

    /// <summary>
    /// 退出教程状态，返回游戏状态
    /// </summary>
    public void ExitTutorialState()
    {
        // Leaving applies only from Tutorial, so a call while Paused or Failed is ignored.
        if (_currentState == GameState.Tutorial)
        {
            SetState(GameState.Playing);
        }
    }

    /// <summary>
    /// 暂停游戏
    /// </summary>
    public void PauseGame()
    {
        // Goes through GameManager so its Playing-only pause rule applies; does nothing when no
        // GameManager exists.
        if (GameManager.Instance != null) GameManager.Instance.PauseGame();
    }

    /// <summary>
    /// 恢复游戏
    /// </summary>
    public void ResumeGame()
    {
        if (GameManager.Instance != null) GameManager.Instance.ResumeGame();
    }

    /// <summary>
    /// 重新开始游戏
    /// </summary>
    public void RestartGame()
    {
        // Restart reloads the active scene with lives reset to 3, keeping level and score.
        if (GameManager.Instance != null) GameManager.Instance.ResetCurrentLevel();
    }

    /// <summary>
    /// 返回主菜单
    /// </summary>
    public void ReturnToMainMenu()
    {
        if (GameManager.Instance != null) GameManager.Instance.LoadMainMenu();
    }

    /// <summary>
    /// 切换暂停状态
    /// </summary>
    public void TogglePause()
    {
        if (GameManager.Instance != null) GameManager.Instance.TogglePause();
    }
}
