/*
 * Wires the main menu. Start and quit forward to GameManager. The two language buttons play a
 * sound and switch the language, and hovering them plays the same sound at lower volume. The
 * title's language is shown by playing an Animator state, set at start and again on each
 * language-change event. That event is subscribed only if GameManager exists when Start runs.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class MainMenuUIController : MonoBehaviour
{
    [Header("UI引用")]
    [SerializeField] private Button startGameButton;
    [SerializeField] private Button quitGameButton;
    [SerializeField] private Button chineseButton;
    [SerializeField] private Button englishButton;
    [SerializeField] private Animator titleSwitchAnimator;

    [SerializeField] private string[] buttonSFX;

    private void Start()
    {
        // 绑定按钮事件
        if (startGameButton != null)
            startGameButton.onClick.AddListener(OnStartGameClicked);

        if (quitGameButton != null)
            quitGameButton.onClick.AddListener(OnQuitGameClicked);

        if (chineseButton != null)
        {
            // Each lambda captures a fixed language, so one handler serves both buttons.
            chineseButton.onClick.AddListener(() => OnLanguageButtonClicked(GameManager.Language.Chinese));
            AddTrigger(chineseButton.gameObject, EventTriggerType.PointerEnter, eventData => OnBtnHover());
        }

        if (englishButton != null)
        {
            englishButton.onClick.AddListener(() => OnLanguageButtonClicked(GameManager.Language.English));
            AddTrigger(englishButton.gameObject, EventTriggerType.PointerEnter, eventData => OnBtnHover());
        }

        // 更新UI文本
        UpdateUIText();

        // 订阅语言变化事件
        if (GameManager.Instance != null)
        {
            GameManager.Instance.OnLanguageChanged += OnLanguageChanged;
        }
    }

    private void OnDestroy()
    {
        // 取消订阅
        if (GameManager.Instance != null)
        {
            GameManager.Instance.OnLanguageChanged -= OnLanguageChanged;
        }
    }

    #region Button Handlers

    private void OnStartGameClicked()
    {
        if (GameManager.Instance != null)
        {
            GameManager.Instance.StartGame();
        }
    }

    private void OnQuitGameClicked()
    {
        if (GameManager.Instance != null)
        {
            GameManager.Instance.QuitGame();
        }
    }

    private void OnLanguageButtonClicked(GameManager.Language language)
    {
        if (AudioManager.Instance != null)
        {
            // Click plays the sound at full volume; hover plays it at 0.5.
            AudioManager.Instance.PlayRandomSFX(buttonSFX, false, 1f);
        }
        
        if (GameManager.Instance != null)
        {
            GameManager.Instance.SwitchLanguage(language);
        }
    }

    #endregion

    #region Event Handlers

    private void OnLanguageChanged(GameManager.Language language)
    {
        UpdateUIText();
    }

    private void OnBtnHover()
    {
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlayRandomSFX(buttonSFX, false, 0.5f);
        }
    }

    /// <summary>
    /// Reuses an existing EventTrigger or adds one, then appends a new entry; each call adds
    /// another entry, so calling it twice for the same event makes the action run twice.
    /// </summary>
    public void AddTrigger(GameObject obj, EventTriggerType triggerType, UnityEngine.Events.UnityAction<BaseEventData> action)
    {
        EventTrigger trigger = obj.GetComponent<EventTrigger>();
        if (trigger == null)
        {
            trigger = obj.AddComponent<EventTrigger>();
        }

        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = triggerType;
        entry.callback = new EventTrigger.TriggerEvent();

        // 添加事件处理程序
        entry.callback.AddListener(action);

        trigger.triggers.Add(entry);
    }

    #endregion

    /// <summary>
    /// 更新UI文本（多语言）
    /// </summary>
    private void UpdateUIText()
    {
        if(titleSwitchAnimator != null && GameManager.Instance != null)
        {
            // Plays the state on layer 0 from its start; any language other than Chinese selects
            // the English state.
            titleSwitchAnimator.Play(GameManager.Instance.CurrentLanguage == GameManager.Language.Chinese? "Switch2Cn" : "Switch2Eng", 0);
        }
    }
}
