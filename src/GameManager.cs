/*
 * Keeps one persistent controller for level, score, lives and language that loads scenes and
 * pushes state into GameStateManager. Flow calls such as StartGame, NextLevel and
 * ResetCurrentLevel clear the failure tracking, update the counters, raise the matching events,
 * reload a scene and set Playing. Losing the last life runs GameOver, which waits retryWaitTime in
 * a coroutine, then posts a FailRetry event and reloads the active scene. When the main game scene
 * loads, a tutorial is chosen one frame later based on the retry flag. The language is read from
 * PlayerPrefs at startup and saved on each switch.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System;
using zFrame.Event;

public class GameManager : MonoBehaviour
{
    public enum Language
    {
        Chinese,
        English
    }

    /// <summary>
    /// 主菜单场景名称
    /// </summary>
    [Header("场景设置")]
    [SerializeField] private string mainMenuScene = "MainMenu";
    /// <summary>
    /// These names are compared with loaded scene names in Start and OnSceneLoaded, and
    /// mainGameScene is what StartGame loads, so both must match the build's scene names exactly.
    /// </summary>
    [SerializeField] private string mainGameScene = "MainScene";

    /// <summary>
    /// 失败后重新游戏等待时间
    /// </summary>
    [Header("游戏死亡重试等待时长")]
    [SerializeField] private float retryWaitTime = 5f;

    [Header("教程设置")]
    [SerializeField] private TutorialData levelStartTutorial;
    [SerializeField] private TutorialData failAndRetryTutorial;
    
    [Header("语言设置")]
    [SerializeField] private Language currentLanguage = Language.Chinese;

    // 游戏数据
    private int _currentLevel = 1;
    private int _playerScore = 0;
    private int _playerLives = 3;
    
    // 失败重试跟踪
    private bool _isRetryingAfterFail = false;
    /// <summary>
    /// Counts failures since the last ResetFailStates. GameOver and the test trigger raise it, and
    /// RetryAfterFail reports it in the FailRetry event.
    /// </summary>
    private int _consecutiveFails = 0;
    // 等待中的失败重试协程，玩家离开时停止
    private Coroutine _gameOverCoroutine;

    /// <summary>
    /// 静态实例
    /// </summary>
    public static GameManager Instance { get; private set; }

    /// <summary>
    /// Each counter event passes the new value after a change. StartGame raises all three even when
    /// a value already equals its reset value.
    /// </summary>
    public event Action OnGameStarted;
    public event Action<Language> OnLanguageChanged;
    public event Action<int> OnScoreChanged;
    public event Action<int> OnLivesChanged;
    public event Action<int> OnLevelChanged;
    
    /// <summary>
    /// 获取当前游戏状态
    /// </summary>
    public GameState CurrentState => GameStateManager.Instance != null ? GameStateManager.Instance.CurrentState : GameState.MainMenu;
    
    /// <summary>
    /// 获取当前关卡
    /// </summary>
    public int CurrentLevel => _currentLevel;
    
    /// <summary>
    /// 获取玩家分数
    /// </summary>
    public int PlayerScore => _playerScore;
    
    /// <summary>
    /// 获取玩家生命值
    /// </summary>
    public int PlayerLives => _playerLives;
    
    /// <summary>
    /// 获取当前语言
    /// </summary>
    public Language CurrentLanguage => currentLanguage;
    
    /// <summary>
    /// 检查游戏是否处于暂停状态
    /// </summary>
    public bool IsPaused => GameStateManager.Instance != null && GameStateManager.Instance.CurrentState == GameState.Paused;

    /// <summary>
    /// 获取失败后重试教程
    /// </summary>
    public TutorialData FailAndRetryTutorial => failAndRetryTutorial;

    // ===== 生命周期方法 =====

    private void Awake()
    {
        // The first instance claims Instance and survives scene loads. Any later copy destroys its
        // whole GameObject, so the subscriptions in Initialize are made only once.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            Initialize();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// The GameStateManager handlers are added only if its Instance already exists when this Awake
    /// runs. The handlers added here only log.
    /// </summary>
    private void Initialize()
    {
        // 订阅场景加载事件
        SceneManager.sceneLoaded += OnSceneLoaded;
        
        // 加载语言设置
        LoadLanguageSettings();
        
        // 初始化游戏状态管理器
        if (GameStateManager.Instance != null)
        {
            GameStateManager.Instance.OnStateChanged += OnGameStateChanged;
            GameStateManager.Instance.OnGameVictory += OnGameVictoryInternal;
            GameStateManager.Instance.OnGameFailed += OnGameFailedInternal;
        }
    }

    /// <summary>
    /// A duplicate destroyed in Awake also runs this. Its unsubscribes name its own instance's
    /// methods, which were never added, so the surviving instance's handlers stay in place.
    /// </summary>
    private void OnDestroy()
    {
        // 取消订阅事件，避免内存泄漏
        if (GameStateManager.Instance != null)
        {
            GameStateManager.Instance.OnStateChanged -= OnGameStateChanged;
            GameStateManager.Instance.OnGameVictory -= OnGameVictoryInternal;
            GameStateManager.Instance.OnGameFailed -= OnGameFailedInternal;
        }
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    private void Start()
    {
        // 初始化游戏状态
        var currentScene = SceneManager.GetActiveScene().name;
        // Any active scene other than mainMenuScene starts in Playing, so launching straight into
        // a level skips the menu state.
        if (GameStateManager.Instance != null)
        {
            GameStateManager.Instance.SetState(currentScene == mainMenuScene ? 
                GameState.MainMenu : GameState.Playing);
        }

        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlayBGM("MoleSong", true, 0.8f);
        }
    }

    // ===== 游戏流程方法 =====

    /// <summary>
    /// 加载主菜单
    /// </summary>
    public void LoadMainMenu()
    {
        // 重置失败状态
        ResetFailStates();

        if (GameStateManager.Instance != null)
        {
            GameStateManager.Instance.SetState(GameState.MainMenu);
        }
        // LoadScene completes on the next frame, so the state set above and the timeScale reset
        // below take effect before the menu appears. SetState(MainMenu) leaves timeScale alone, so
        // without the reset a game left from pause would stay frozen at 0.
        SceneManager.LoadScene(mainMenuScene);

        // 确保游戏时间正常
        Time.timeScale = 1f;
    }

    /// <summary>
    /// 开始新游戏
    /// </summary>
    public void StartGame()
    {
        // Clearing the retry flag first makes the next main-scene load pick the level-start
        // tutorial rather than the fail-and-retry one. It also stops any pending retry coroutine.
        ResetFailStates();
        _currentLevel = 1;
        _playerScore = 0;
        _playerLives = 3;

        // Listeners receive the reset values 1, 0 and 3 before the scene load begins.
        OnLevelChanged?.Invoke(_currentLevel);
        OnScoreChanged?.Invoke(_playerScore);
        OnLivesChanged?.Invoke(_playerLives);

        SceneManager.LoadScene(mainGameScene);

        if (GameStateManager.Instance != null)
        {
            // If the state is already Playing, SetState returns early without touching timeScale.
            // That is why the time scale is also forced to 1 here.
            GameStateManager.Instance.SetState(GameState.Playing);
        }

        // 确保游戏时间正常
        Time.timeScale = 1f;

        // 触发游戏开始事件
        OnGameStarted?.Invoke();

        Debug.Log("Game started");
    }

    /// <summary>
    /// 进入下一关
    /// </summary>
    public void NextLevel()
    {
        // NextLevel only raises the counter and reloads the active scene through
        // ResetCurrentLevel. No other scene is chosen, so level 2 reuses the same scene with
        // _currentLevel = 2.
        ResetFailStates();
        _currentLevel++;
        OnLevelChanged?.Invoke(_currentLevel);

        // 重置当前关卡而不是重新加载主场景
        ResetCurrentLevel();
    }

    /// <summary>
    /// 重置当前关卡
    /// </summary>
    public void ResetCurrentLevel()
    {
        // Lives go back to 3 while score and level stay, so a reset keeps progress.
        ResetFailStates();
        _playerLives = 3;
        OnLivesChanged?.Invoke(_playerLives);

        // 重新加载当前场景
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);

        // This runs before the reload completes. Reloading the main game scene then fires
        // OnSceneLoaded, which sets Playing again (a no-op) and queues the tutorial.
        if (GameStateManager.Instance != null)
        {
            GameStateManager.Instance.SetState(GameState.Playing);
        }
        
        // 确保游戏时间正常
        Time.timeScale = 1f;

        Debug.Log($"Level {_currentLevel} reset");
    }

    /// <summary>
    /// 胜利
    /// </summary>
    public void Victory()
    {
        ResetFailStates();

        if (GameStateManager.Instance != null)
        {
            GameStateManager.Instance.SetState(GameState.Victory);
        }
        Debug.Log("Victory!");
    }

    /// <summary>
    /// 游戏结束
    /// </summary>
    public void GameOver()
    {
        // Fails accumulate across retries, so two GameOver calls with no ResetFailStates between
        // them give _consecutiveFails = 2. The flag set here survives the reload, so
        // DelayedTutorialStart picks the fail-and-retry tutorial.
        _consecutiveFails++;
        _isRetryingAfterFail = true;

        if (GameStateManager.Instance != null)
        {
            // Entering Failed makes GameStateManager raise OnGameFailed. SmartFailRetryManager
            // uses that to record a failure reason in this same frame, before the retry event
            // arrives.
            GameStateManager.Instance.SetState(GameState.Failed);
        }

        // This coroutine runs on the persistent object, so it survives the reload it triggers;
        // with the default retryWaitTime of 5 it fires 5 scaled seconds later, unless ResetFailStates
        // stops it first (main menu, new game, level reset).
        _gameOverCoroutine = StartCoroutine(GameOverWithDelay());
    }

    /// <summary>
    /// 延迟游戏结束处理
    /// </summary>
    private IEnumerator GameOverWithDelay()
    {
        // WaitForSeconds counts scaled time, so the retry delay does not advance while timeScale
        // is 0.
        yield return new WaitForSeconds(retryWaitTime);
        RetryAfterFail();
    }

    /// <summary>
    /// 失败后重试
    /// </summary>
    private void RetryAfterFail()
    {
        Debug.Log($"Retrying after fail. Consecutive fails: {_consecutiveFails}");

        // 触发失败重试事件
        TriggerFailRetryEvent();

        // 重置玩家生命值
        _playerLives = 3;
        // The retry event was posted before this reset, so it carries the lives value at the
        // moment of failure: 0 when LoseLife took the last of one life.
        OnLivesChanged?.Invoke(_playerLives);

        // 重新加载当前关卡
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);

        // _isRetryingAfterFail is left true here. Only ResetFailStates clears it, so the tutorial
        // choice after this reload still sees it.
        if (GameStateManager.Instance != null)
        {
            GameStateManager.Instance.SetState(GameState.Playing);
        }

        // 确保游戏时间正常
        Time.timeScale = 1f;
    }

    /// <summary>
    /// 触发失败重试事件
    /// </summary>
    private void TriggerFailRetryEvent()
    {
        // Allocates a zFrame args object, fills it with the fail count and the current lives, and
        // dispatches it. SmartFailRetryManager listens for FailRetryEventArgs.
        var failRetryArgs = EventManager.Allocate<FailRetryEventArgs>();
        failRetryArgs.Config(_consecutiveFails, _playerLives);
        EventManagerEx.Invoke(failRetryArgs);
    }

    /// <summary>
    /// 重置失败状态
    /// </summary>
    private void ResetFailStates()
    {
        _isRetryingAfterFail = false;
        _consecutiveFails = 0;
        // Stopping the stored coroutine keeps a pending retry from reloading the scene after the
        // player has already gone to the menu, started a new game or reset the level.
        if (_gameOverCoroutine != null) StopCoroutine(_gameOverCoroutine);
    }

    /// <summary>
    /// 退出游戏
    /// </summary>
    public void QuitGame()
    {
        Application.Quit();
    }

    // ===== 事件处理方法 =====

    /// <summary>
    /// 场景加载回调
    /// </summary>
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // 根据场景设置游戏状态
        if (GameStateManager.Instance == null) return;

        // Only the two configured names are recognised; any other loaded scene leaves the state
        // unchanged. This handler lives on the persistent object, so it also runs for reloads of
        // the same scene.
        if (scene.name == mainGameScene)
        {
            GameStateManager.Instance.SetState(GameState.Playing);
            Time.timeScale = 1f;

            // 延迟一帧触发教程，确保场景所有组件已初始化
            StartCoroutine(DelayedTutorialStart());
        }
        else if (scene.name == mainMenuScene)
        {
            GameStateManager.Instance.SetState(GameState.MainMenu);
        }
    }

    /// <summary>
    /// 延迟触发教程
    /// </summary>
    private IEnumerator DelayedTutorialStart()
    {
        yield return null; // 等待一帧

        // 优先顺序：失败重试教程 > 关卡开始教程
        if (_isRetryingAfterFail && failAndRetryTutorial != null && TutorialManager.Instance != null)
        {
            // If a retry is in progress but no fail-and-retry tutorial is assigned, the else
            // branch still shows the level-start tutorial.
            TutorialManager.Instance.TriggerTutorial(failAndRetryTutorial);
        }
        else if (levelStartTutorial != null && TutorialManager.Instance != null)
        {
            TutorialManager.Instance.TriggerTutorial(levelStartTutorial);
        }
    }

    /// <summary>
    /// 游戏状态改变回调
    /// </summary>
    private void OnGameStateChanged(GameState previousState, GameState newState)
    {
        Debug.Log($"Game State Changed: {previousState} -> {newState}");
    }

    /// <summary>
    /// 内部游戏胜利处理
    /// </summary>
    private void OnGameVictoryInternal()
    {
        Debug.Log("GameManager: Victory event received");
    }

    /// <summary>
    /// 内部游戏失败处理
    /// </summary>
    private void OnGameFailedInternal()
    {
        Debug.Log("GameManager: Failed event received");
    }

    // ===== 暂停相关方法 =====

    /// <summary>
    /// 暂停游戏
    /// </summary>
    public void PauseGame()
    {
        // Only Playing can become Paused. From Tutorial, Failed or any other state the call does
        // nothing.
        if (GameStateManager.Instance != null && GameStateManager.Instance.CurrentState == GameState.Playing)
        {
            GameStateManager.Instance.SetState(GameState.Paused);
        }
    }

    /// <summary>
    /// 恢复游戏
    /// </summary>
    public void ResumeGame()
    {
        if (GameStateManager.Instance != null && GameStateManager.Instance.CurrentState == GameState.Paused)
        {
            GameStateManager.Instance.SetState(GameState.Playing);
        }
    }

    /// <summary>
    /// 切换暂停状态
    /// </summary>
    public void TogglePause()
    {
        // States other than Playing and Paused are ignored, so a toggle during a tutorial or after
        // failing has no effect.
        if (GameStateManager.Instance == null) return;

        var currentState = GameStateManager.Instance.CurrentState;
        if (currentState == GameState.Playing)
        {
            PauseGame();
        }
        else if (currentState == GameState.Paused)
        {
            ResumeGame();
        }
    }

    // ===== 语言相关方法 =====

    /// <summary>
    /// 切换语言
    /// </summary>
    /// <param name="newLanguage">新语言</param>
    public void SwitchLanguage(Language newLanguage)
    {
        // An unchanged language returns before saving, so no event fires and PlayerPrefs is not
        // written.
        if (currentLanguage == newLanguage) return;

        Language oldLanguage = currentLanguage;
        currentLanguage = newLanguage;

        // 保存语言设置
        SaveLanguageSettings();

        // 触发语言改变事件
        TriggerLanguageChangedEvent(oldLanguage, newLanguage);
        // Both notification paths fire: the zFrame LanguageEventArgs carrying the new and then the
        // old language, and this C# event carrying only the new one.
        OnLanguageChanged?.Invoke(currentLanguage);

        Debug.Log($"Language switched to: {currentLanguage}");
    }

    /// <summary>
    /// 触发语言改变事件
    /// </summary>
    private void TriggerLanguageChangedEvent(Language oldLanguage, Language newLanguage)
    {
        var languageArgs = EventManager.Allocate<LanguageEventArgs>();
        languageArgs.Config(newLanguage, oldLanguage);
        EventManagerEx.Invoke(languageArgs);
    }

    /// <summary>
    /// 切换语言（在中英文之间切换）
    /// </summary>
    public void ToggleLanguage()
    {
        // Any value other than Chinese toggles to Chinese.
        Language newLanguage = currentLanguage == Language.Chinese ? 
            Language.English : Language.Chinese;
        
        SwitchLanguage(newLanguage);
    }

    /// <summary>
    /// 保存语言设置
    /// </summary>
    private void SaveLanguageSettings()
    {
        // The language is stored as the enum's int value under the key Language, and
        // LoadLanguageSettings reads it back on the next startup.
        PlayerPrefs.SetInt("Language", (int)currentLanguage);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// 加载语言设置
    /// </summary>
    private void LoadLanguageSettings()
    {
        if (PlayerPrefs.HasKey("Language"))
        {
            // Without a saved key, the Inspector value of currentLanguage is kept.
            currentLanguage = (Language)PlayerPrefs.GetInt("Language");
        }
    }

    // ===== 玩家数据相关方法 =====

    /// <summary>
    /// 增加玩家分数
    /// </summary>
    /// <param name="amount">分数量</param>
    public void AddScore(int amount)
    {
        _playerScore += amount;
        OnScoreChanged?.Invoke(_playerScore);
    }

    /// <summary>
    /// 玩家失去生命
    /// </summary>
    public void LoseLife()
    {
        _playerLives--;
        OnLivesChanged?.Invoke(_playerLives);

        // Each call that leaves lives at zero or below calls GameOver. With 3 lives, the third
        // LoseLife triggers it.
        if (_playerLives <= 0)
        {
            GameOver();
        }
    }

    /// <summary>
    /// 玩家获得生命
    /// </summary>
    /// <param name="amount">生命量</param>
    public void GainLife(int amount = 1)
    {
        // There is no upper cap, and gains are not carried forward: a retry or reset sets lives
        // back to exactly 3.
        _playerLives += amount;
        OnLivesChanged?.Invoke(_playerLives);
    }

    /// <summary>
    /// 获取连续失败次数
    /// </summary>
    /// <returns>连续失败次数</returns>
    public int GetConsecutiveFails()
    {
        return _consecutiveFails;
    }

    /// <summary>
    /// 检查是否正在失败重试中
    /// </summary>
    /// <returns>是否正在失败重试</returns>
    public bool IsRetryingAfterFail()
    {
        return _isRetryingAfterFail;
    }

    /// <summary>
    /// 程序化触发失败重试（用于编辑器测试）
    /// </summary>
    public void TriggerFailRetryForTest()
    {
        // This skips GameOver, the Failed state and the wait. GameStateManager therefore does not
        // raise OnGameFailed for this retry, and the scene reloads immediately.
        _consecutiveFails++;
        _isRetryingAfterFail = true;
        RetryAfterFail();
    }
}
