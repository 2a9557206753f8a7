/*
 * Drives the in-game screens: the pause menu, the victory and game-over panels, and the score,
 * lives and level HUD. Start hides all three panels, wires the buttons and subscribes to
 * GameStateManager, GameManager and TutorialManager events, then fills the text once. OnDestroy
 * removes the same subscriptions. Buttons and Escape only ask GameManager to pause, resume, reload
 * or switch language. The panels are shown or hidden in the state event handlers, so the UI
 * follows state changes rather than its own clicks.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using zFrame.Event;

public class InGameUIController : MonoBehaviour
{
    [Header("游戏内菜单")]
    [SerializeField] private GameObject inGameMenuPanel;
    [SerializeField] private Button resumeButton;
    [SerializeField] private Button quitToMenuButton;
    [SerializeField] private Button switchLanguageButton;

    [Header("胜利UI")]
    [SerializeField] private GameObject victoryPanel;
    [SerializeField] private Button victoryContinueButton;
    [SerializeField] private TMP_Text victoryMessageText;

    [Header("失败UI")]
    [SerializeField] private GameObject gameOverPanel;
    [SerializeField] private Button retryButton;
    [SerializeField] private Button gameOverQuitButton;

    [Header("HUD")]
    [SerializeField] private Text scoreText;
    [SerializeField] private Text livesText;
    [SerializeField] private Text levelText;

    [Header("本地化文本")]
    [SerializeField] private TMP_Text pausedText;
    [SerializeField] private TMP_Text gameOverText;
    [SerializeField] private TMP_Text retryText;

    #region Unity Lifecycle

    /// <summary>
    /// Subscriptions are made only for managers whose Instance exists when Start runs; a manager
    /// created later is never listened to.
    /// </summary>
    private void Start()
    {
        // 初始化UI状态
        if (inGameMenuPanel != null)
            inGameMenuPanel.SetActive(false);

        if (victoryPanel != null)
            victoryPanel.SetActive(false);

        if (gameOverPanel != null)
            gameOverPanel.SetActive(false);

        // 初始化按钮事件
        InitializeButtons();

        // 订阅事件
        RegisterEvents();

        // 更新文本
        UpdateUIText();

        // 更新HUD
        UpdateHUD();
    }

    /// <summary>
    /// Tied to enable state rather than Start and OnDestroy, so the victory listener is dropped
    /// while this object is disabled and restored when it is re-enabled.
    /// </summary>
    private void OnEnable()
    {
        EventManager.AddListener(GameEvent.Victory, OnVictoryTriggered);
    }

    private void OnDisable()
    {
        EventManager.DelListener(GameEvent.Victory, OnVictoryTriggered);
    }

    /// <summary>
    /// Escape both opens and closes the menu; whether the panel appears depends on OnGamePaused
    /// being raised in response.
    /// </summary>
    private void Update()
    {
        // ESC键切换暂停菜单
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            ToggleInGameMenu();
        }
    }

    #endregion

    #region Initialization

    private void InitializeButtons()
    {
        // 游戏内菜单按钮
        if (resumeButton != null)
            resumeButton.onClick.AddListener(OnResumeClicked);

        if (quitToMenuButton != null)
            quitToMenuButton.onClick.AddListener(OnQuitToMenuClicked);

        if (switchLanguageButton != null)
            switchLanguageButton.onClick.AddListener(OnSwitchLanguageClicked);

        // 胜利UI按钮
        if (victoryContinueButton != null)
            victoryContinueButton.onClick.AddListener(OnVictoryContinueClicked);

        // 失败UI按钮
        if (retryButton != null)
            retryButton.onClick.AddListener(OnRetryClicked);

        if (gameOverQuitButton != null)
            gameOverQuitButton.onClick.AddListener(OnGameOverQuitClicked);
    }

    private void RegisterEvents()
    {
        if (GameStateManager.Instance != null)
        {
            GameStateManager.Instance.OnGamePaused += OnGamePaused;
            GameStateManager.Instance.OnGameResumed += OnGameResumed;
            GameStateManager.Instance.OnGameVictory += OnGameVictory;
            GameStateManager.Instance.OnGameFailed += OnGameFailed;
        }

        if (GameManager.Instance != null)
        {
            GameManager.Instance.OnScoreChanged += OnScoreChanged;
            GameManager.Instance.OnLivesChanged += OnLivesChanged;
            GameManager.Instance.OnLevelChanged += OnLevelChanged;
            GameManager.Instance.OnLanguageChanged += OnLanguageChanged;
        }

        // 订阅教程事件
        if (TutorialManager.Instance != null)
        {
            TutorialManager.Instance.OnTutorialStartedEvent += OnTutorialStarted;
        }
    }

    private void OnDestroy()
    {
        // 取消订阅
        if (GameStateManager.Instance != null)
        {
            GameStateManager.Instance.OnGamePaused -= OnGamePaused;
            GameStateManager.Instance.OnGameResumed -= OnGameResumed;
            GameStateManager.Instance.OnGameVictory -= OnGameVictory;
            GameStateManager.Instance.OnGameFailed -= OnGameFailed;
        }

        if (GameManager.Instance != null)
        {
            GameManager.Instance.OnScoreChanged -= OnScoreChanged;
            GameManager.Instance.OnLivesChanged -= OnLivesChanged;
            GameManager.Instance.OnLevelChanged -= OnLevelChanged;
            GameManager.Instance.OnLanguageChanged -= OnLanguageChanged;
        }

        if (TutorialManager.Instance != null)
        {
            TutorialManager.Instance.OnTutorialStartedEvent -= OnTutorialStarted;
        }
    }

    #endregion

    #region Menu Control

    private void ToggleInGameMenu()
    {
        if (GameManager.Instance == null) return;

        if (GameManager.Instance.IsPaused)
        {
            GameManager.Instance.ResumeGame();
        }
        else
        {
            GameManager.Instance.PauseGame();
        }
    }

    private void OnResumeClicked()
    {
        if (GameManager.Instance != null)
        {
            GameManager.Instance.ResumeGame();
        }
    }

    private void OnQuitToMenuClicked()
    {
        if (GameManager.Instance != null)
        {
            GameManager.Instance.ResumeGame(); // 先恢复时间
            GameManager.Instance.LoadMainMenu();
        }
    }

    private void OnSwitchLanguageClicked()
    {
        if (GameManager.Instance != null)
        {
            GameManager.Instance.ToggleLanguage();
        }
    }

    #endregion

    #region Victory/Defeat Control

    /// <summary>
    /// Hides the victory panel itself before loading the main menu, unlike the retry and game-over
    /// quit handlers, which only call GameManager.
    /// </summary>
    private void OnVictoryContinueClicked()
    {
        if (victoryPanel != null)
            victoryPanel.SetActive(false);

        if (GameManager.Instance != null)
        {
            GameManager.Instance.LoadMainMenu();
        }
    }

    private void OnRetryClicked()
    {
        if (GameManager.Instance != null)
        {
            GameManager.Instance.ResetCurrentLevel();
        }
    }

    private void OnGameOverQuitClicked()
    {
        if (GameManager.Instance != null)
        {
            GameManager.Instance.LoadMainMenu();
        }
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// Panels are shown and hidden only in these state handlers, not in the button handlers.
    /// </summary>
    private void OnGamePaused()
    {
        if (inGameMenuPanel != null)
            inGameMenuPanel.SetActive(true);
    }

    private void OnGameResumed()
    {
        if (inGameMenuPanel != null)
            inGameMenuPanel.SetActive(false);
    }

    private void OnGameVictory()
    {
        if (victoryPanel != null)
            victoryPanel.SetActive(true);
    }

    private void OnGameFailed()
    {
        if (gameOverPanel != null)
            gameOverPanel.SetActive(true);
    }

    /// <summary>
    /// Each HUD handler ignores its argument and redraws all three fields from GameManager, so
    /// every field matches GameManager's current values rather than the last event alone.
    /// </summary>
    private void OnScoreChanged(int score)
    {
        UpdateHUD();
    }

    private void OnLivesChanged(int lives)
    {
        UpdateHUD();
    }

    private void OnLevelChanged(int level)
    {
        UpdateHUD();
    }

    /// <summary>
    /// Language affects both the static labels and the HUD prefixes, so both are refreshed.
    /// </summary>
    private void OnLanguageChanged(GameManager.Language language)
    {
        UpdateUIText();
        UpdateHUD();
    }

    private void OnTutorialStarted(TutorialData tutorial)
    {
        Debug.Log($"Tutorial started: {tutorial.tutorialName}");
    }

    /// <summary>
    /// Only logs; arguments of any other type are ignored, and a null VictoryTrigger prints an
    /// empty name.
    /// </summary>
    private void OnVictoryTriggered(BaseEventArgs args)
    {
        if (args is VictoryEventArgs victoryArgs)
        {
            Debug.Log($"Victory triggered by {victoryArgs.VictoryTrigger?.name}, tutorial: {victoryArgs.TutorialId}");
        }
    }

    #endregion

    #region UI Update

    /// <summary>
    /// 更新UI文本（多语言）
    /// </summary>
    private void UpdateUIText()
    {
        // Any language other than Chinese gets the English strings, since only a Chinese-or-not
        // flag is checked; unassigned text fields are skipped.
        if (GameManager.Instance == null) return;

        bool isChinese = GameManager.Instance.CurrentLanguage == GameManager.Language.Chinese;

        // 更新暂停菜单文本
        if (pausedText != null)
        {
            pausedText.text = isChinese ? "暂停" : "Paused";
        }

        // 更新胜利UI文本
        if (victoryMessageText != null)
        {
            victoryMessageText.text = isChinese ? "鼠鼠的胜利" : "Mole's Win!";
        }

        // 更新失败UI文本
        if (gameOverText != null)
        {
            gameOverText.text = isChinese ? "游戏失败" : "Game Over";
        }

        if (retryText != null)
        {
            retryText.text = isChinese ? "重试关卡" : "Retry Level";
        }
    }

    /// <summary>
    /// 更新HUD显示
    /// </summary>
    private void UpdateHUD()
    {
        // Reads score, lives and level directly from GameManager each time; e.g. Chinese with a
        // score of 120 shows "分数: 120", English shows "Score: 120".
        if (GameManager.Instance == null) return;

        bool isChinese = GameManager.Instance.CurrentLanguage == GameManager.Language.Chinese;

        if (scoreText != null)
        {
            scoreText.text = isChinese ? $"分数: {GameManager.Instance.PlayerScore}" : $"Score: {GameManager.Instance.PlayerScore}";
        }

        if (livesText != null)
        {
            livesText.text = isChinese ? $"生命: {GameManager.Instance.PlayerLives}" : $"Lives: {GameManager.Instance.PlayerLives}";
        }

        if (levelText != null)
        {
            levelText.text = isChinese ? $"关卡: {GameManager.Instance.CurrentLevel}" : $"Level: {GameManager.Instance.CurrentLevel}";
        }
    }

    #endregion
}
