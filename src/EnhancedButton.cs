/*
 * Adds hover, press and keyboard-selection feedback to a UI Button. Pointer and select events
 * update two flags, isHovering and isPressed. Each event then restarts a scale coroutine and a
 * color coroutine, which ease from the current values toward a target. Sounds come either from a
 * named list played through AudioManager or from a local AudioClip array on an AudioSource. The
 * label shows one of two stored strings, chosen by GameManager's current language and refreshed on
 * its language-change event. Awake must run before OnEnable and the animations, because it caches
 * the components and the original scale that every target is derived from.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

[RequireComponent(typeof(Button), typeof(Image))]
public class EnhancedButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, ISelectHandler, IDeselectHandler
{
    [Header("Sound Settings")]
    [SerializeField] private bool usingClickSoundsOnly = false;
    [SerializeField] private string[] clickSoundNames;
    [SerializeField] private AudioClip[] clickSounds;
    [SerializeField] private float soundVolume = 1f;
    [SerializeField] private TMP_Text buttonText;

    [Header("Animation Settings")]
    [SerializeField] private float hoverScale = 1.1f;
    [SerializeField] private float clickScale = 0.95f;
    [SerializeField] private float hoverDuration = 0.2f;
    [SerializeField] private float clickDuration = 0.1f;
    [SerializeField] private AnimationCurve hoverCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    [SerializeField] private AnimationCurve clickCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

    [Header("Color Settings")]
    [SerializeField] private Color normalColor = Color.white;
    [SerializeField] private Color hoverColor = new Color(0.95f, 0.95f, 0.95f, 1f);
    [SerializeField] private Color pressedColor = new Color(0.9f, 0.9f, 0.9f, 1f);
    [SerializeField] private float colorTransitionDuration = 0.15f;

    [Header("References")]
    [SerializeField] private AudioSource audioSource;

    [Header("Localization")]
    [SerializeField] private string chineseText = "按钮";
    [SerializeField] private string englishText = "Button";

    // 组件引用
    private Button button;
    private Image image;
    private RectTransform rectTransform;

    // 动画相关
    private Vector3 originalScale;
    private Color currentColor;
    /// <summary>
    /// Handles of the running coroutines. Each Start method stops the previous one first, so only
    /// one scale animation and one color animation run at a time.
    /// </summary>
    private Coroutine scaleCoroutine;
    private Coroutine colorCoroutine;

    // 状态标记
    private bool isHovering = false;
    /// <summary>
    /// Together with isHovering, decides where a release goes: released while still over the button
    /// returns to hover scale and color, released after leaving returns to normal.
    /// </summary>
    private bool isPressed = false;

    /// <summary>
    /// Caches components and the scale present at wake-up; every later scale target is a multiple
    /// of that value, and OnEnable snaps back to it, so a localScale set from elsewhere after Awake
    /// does not last.
    /// </summary>
    void Awake()
    {
        // 获取组件
        button = GetComponent<Button>();
        image = GetComponent<Image>();
        rectTransform = GetComponent<RectTransform>();

        // 保存原始缩放
        originalScale = rectTransform.localScale;

        // 如果没有分配AudioSource，尝试获取或添加一个
        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
            if (audioSource == null)
            {
                // An added AudioSource gets playOnAwake off so it only sounds through PlayOneShot.
                audioSource = gameObject.AddComponent<AudioSource>();
                audioSource.playOnAwake = false;
            }
        }

        // 如果没有分配按钮文本，尝试从子物体获取
        if (buttonText == null)
        {
            // Takes the first TMP_Text found on this object or its children; if none is found, all
            // text updates are skipped.
            buttonText = GetComponentInChildren<TMP_Text>();
        }

        // 初始化颜色
        image.color = normalColor;
        currentColor = normalColor;
    }

    /// <summary>
    /// Whether or not Inspector listeners exist, OnButtonClick is added alongside them, so clicks
    /// play a sound in addition to whatever else the button does. The language subscription is made
    /// only if GameManager exists at this moment.
    /// </summary>
    void Start()
    {
        // 添加按钮点击事件，但不会与外部添加的事件冲突
        if (button.onClick.GetPersistentEventCount() == 0)
        {
            button.onClick.AddListener(OnButtonClick);
        }
        else
        {
            button.onClick.AddListener(OnButtonClick);
        }

        // 更新按钮文本
        UpdateButtonText();

        // 订阅游戏管理器的语言变化事件
        if (GameManager.Instance != null)
        {
            GameManager.Instance.OnLanguageChanged += OnLanguageChanged;
        }
    }

    /// <summary>
    /// Runs after Awake on the first enable and on every re-enable. Disabling mid-animation stops
    /// the coroutines before they reach their final lines, leaving stale handles and a half-scaled,
    /// half-tinted button, so scale, color, flags and handles are reset here.
    /// </summary>
    void OnEnable()
    {
        // 重置状态
        rectTransform.localScale = originalScale;
        image.color = normalColor;
        currentColor = normalColor;
        isHovering = false;
        isPressed = false;

        // 确保没有正在运行的动画
        if (scaleCoroutine != null)
        {
            StopCoroutine(scaleCoroutine);
            scaleCoroutine = null;
        }

        if (colorCoroutine != null)
        {
            StopCoroutine(colorCoroutine);
            colorCoroutine = null;
        }
    }

    void OnDestroy()
    {
        // 取消语言变化事件的订阅，防止内存泄漏
        if (GameManager.Instance != null)
        {
            GameManager.Instance.OnLanguageChanged -= OnLanguageChanged;
        }
    }

    /// <summary>
    /// 当语言发生变化时的回调
    /// </summary>
    private void OnLanguageChanged(GameManager.Language newLanguage)
    {
        UpdateButtonText();
    }

    /// <summary>
    /// 根据当前语言更新按钮文本
    /// </summary>
    private void UpdateButtonText()
    {
        if (buttonText == null) return;

        // 检查GameManager是否存在，防止空引用错误
        if (GameManager.Instance != null)
        {
            // Languages other than Chinese and English match no case and leave the current text
            // unchanged; without a GameManager the Chinese text is shown.
            switch (GameManager.Instance.CurrentLanguage)
            {
                case GameManager.Language.Chinese:
                    buttonText.text = chineseText;
                    break;
                case GameManager.Language.English:
                    buttonText.text = englishText;
                    break;
            }
        }
        else
        {
            // 默认使用中文文本
            buttonText.text = chineseText;
        }
    }

    #region 鼠标事件处理

    /// <summary>
    /// Hover plays the same random sound as a click; all pointer and select events are ignored
    /// while the button is not interactable.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!button.interactable) return;

        isHovering = true;

        // 播放悬停音效
        PlayRandomClickSound();

        StartHoverAnimation();
        StartColorTransition(hoverColor);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (!button.interactable) return;

        isHovering = false;

        // 如果不在按下状态，恢复原始缩放和颜色
        if (!isPressed)
        {
            // While the button is held, leaving keeps the pressed look; OnPointerUp later sees
            // isHovering false and runs the exit animation instead.
            StartExitAnimation();
            StartColorTransition(normalColor);
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (!button.interactable) return;

        isPressed = true;

        StartClickDownAnimation();
        StartColorTransition(pressedColor);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (!button.interactable) return;

        isPressed = false;

        // 如果鼠标仍然在按钮上，恢复悬停缩放和颜色
        if (isHovering)
        {
            // Returns to hover scale using the click timing and curve, starting from the pressed
            // scale, e.g. 0.95 back up to 1.1 over 0.1 s.
            StartClickUpAnimation();
            StartColorTransition(hoverColor);
        }
        else
        {
            StartExitAnimation();
            StartColorTransition(normalColor);
        }
    }

    #endregion

    #region 键盘事件处理

    /// <summary>
    /// Keyboard or gamepad selection reuses the hover state, so a release while selected goes back
    /// to hover rather than normal.
    /// </summary>
    public void OnSelect(BaseEventData eventData)
    {
        if (!button.interactable) return;

        // 键盘选择时的视觉反馈（类似于鼠标悬停）
        isHovering = true;

        // 播放选择音效
        PlayRandomClickSound();

        StartHoverAnimation();
        StartColorTransition(hoverColor);
    }

    public void OnDeselect(BaseEventData eventData)
    {
        if (!button.interactable) return;

        isHovering = false;

        // Unlike pointer exit, deselect returns to normal even if isPressed is still set.
        StartExitAnimation();
        StartColorTransition(normalColor);
    }

    #endregion

    #region 按钮点击事件处理

    private void OnButtonClick()
    {
        if (!button.interactable) return;

        // 播放点击音效
        PlayRandomClickSound();
    }

    #endregion

    #region 音效处理

    /// <summary>
    /// 播放随机点击音效
    /// </summary>
    private void PlayRandomClickSound()
    {
        // The AudioManager path is taken unless usingClickSoundsOnly is set, and it returns after
        // that call, so clickSounds are not tried on this path.
        if (!usingClickSoundsOnly && AudioManager.Instance != null)
        {
            AudioManager.Instance.PlayRandomSFX(clickSoundNames, false, soundVolume);
            return;
        }

        // 直接使用AudioClip数组播放
        if (clickSounds != null && clickSounds.Length > 0 && audioSource != null)
        {
            // Random.Range with ints excludes the upper bound, so with 3 clips the index is 0, 1
            // or 2.
            int randomIndex = Random.Range(0, clickSounds.Length);
            audioSource.PlayOneShot(clickSounds[randomIndex], soundVolume);
        }
    }

    #endregion

    #region 动画处理

    private void StartHoverAnimation()
    {
        if (scaleCoroutine != null)
        {
            StopCoroutine(scaleCoroutine);
        }

        // Starts from the current scale rather than the original, so an interrupted animation
        // continues smoothly; e.g. re-entering at 1.05 eases from 1.05 to 1.1.
        scaleCoroutine = StartCoroutine(AnimateScale(rectTransform.localScale, originalScale * hoverScale, hoverDuration, hoverCurve));
    }

    private void StartExitAnimation()
    {
        if (scaleCoroutine != null)
        {
            StopCoroutine(scaleCoroutine);
        }

        scaleCoroutine = StartCoroutine(AnimateScale(rectTransform.localScale, originalScale, hoverDuration, hoverCurve));
    }

    private void StartClickDownAnimation()
    {
        if (scaleCoroutine != null)
        {
            StopCoroutine(scaleCoroutine);
        }

        scaleCoroutine = StartCoroutine(AnimateScale(rectTransform.localScale, originalScale * clickScale, clickDuration, clickCurve));
    }

    private void StartClickUpAnimation()
    {
        if (scaleCoroutine != null)
        {
            StopCoroutine(scaleCoroutine);
        }

        scaleCoroutine = StartCoroutine(AnimateScale(rectTransform.localScale, originalScale * hoverScale, clickDuration, clickCurve));
    }

    /// <summary>
    /// Advances by unscaled time, so it still moves when Time.timeScale is 0. LerpUnclamped follows
    /// curve values outside 0–1, so a custom curve can overshoot. The final frame's normalized time
    /// can pass 1, after which the scale is snapped to the exact target. A duration of 0 or less
    /// skips the loop and snaps at once.
    /// </summary>
    private System.Collections.IEnumerator AnimateScale(Vector3 startScale, Vector3 targetScale, float duration, AnimationCurve curve)
    {
        float time = 0f;

        while (time < duration)
        {
            time += Time.unscaledDeltaTime;
            float normalizedTime = time / duration;
            float curveValue = curve.Evaluate(normalizedTime);

            rectTransform.localScale = Vector3.LerpUnclamped(startScale, targetScale, curveValue);

            yield return null;
        }

        rectTransform.localScale = targetScale;
        // Reached only on normal completion; a stopped coroutine never gets here, so the handle is
        // otherwise overwritten or cleared by the callers.
        scaleCoroutine = null;
    }

    private void StartColorTransition(Color targetColor)
    {
        if (colorCoroutine != null)
        {
            StopCoroutine(colorCoroutine);
        }

        colorCoroutine = StartCoroutine(AnimateColor(targetColor));
    }

    private System.Collections.IEnumerator AnimateColor(Color targetColor)
    {
        // Starts from the image's actual color, so an interrupted transition continues from the
        // blended color; Color.Lerp clamps t, so the last frame's overshoot past 1 has no effect.
        Color startColor = image.color;
        float time = 0f;

        while (time < colorTransitionDuration)
        {
            time += Time.unscaledDeltaTime;
            float normalizedTime = time / colorTransitionDuration;

            image.color = Color.Lerp(startColor, targetColor, normalizedTime);

            yield return null;
        }

        image.color = targetColor;
        currentColor = targetColor;
        colorCoroutine = null;
    }

    #endregion

    #region 公共方法

    /// <summary>
    /// 设置按钮的可交互状态
    /// </summary>
    /// <param name="interactable">是否可交互</param>
    public void SetButtonInteractable(bool interactable)
    {
        // Disabling also stops both animations and snaps to rest, since pointer events are ignored
        // afterward and no exit event would restore the look; enabling changes nothing visual.
        button.interactable = interactable;

        if (!interactable)
        {
            // 如果按钮变为不可交互，确保动画停止并恢复原始状态
            if (scaleCoroutine != null)
            {
                StopCoroutine(scaleCoroutine);
                scaleCoroutine = null;
            }

            if (colorCoroutine != null)
            {
                StopCoroutine(colorCoroutine);
                colorCoroutine = null;
            }

            rectTransform.localScale = originalScale;
            image.color = normalColor;
            currentColor = normalColor;
            isHovering = false;
            isPressed = false;
        }
    }

    /// <summary>
    /// 添加额外的按钮点击监听器
    /// </summary>
    /// <param name="action">点击时执行的操作</param>
    public void AddAdditionalClickListener(UnityEngine.Events.UnityAction action)
    {
        button.onClick.AddListener(action);
    }

    /// <summary>
    /// 移除所有额外的点击监听器
    /// </summary>
    public void RemoveAllClickListeners()
    {
        // RemoveAllListeners clears only listeners added at runtime, not Inspector ones;
        // OnButtonClick is re-added so the click sound survives.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(OnButtonClick); // 重新添加默认监听器
    }

    /// <summary>
    /// 更新按钮的多语言文本
    /// </summary>
    /// <param name="newChineseText">中文文本</param>
    /// <param name="newEnglishText">英文文本</param>
    public void UpdateButtonText(string newChineseText, string newEnglishText)
    {
        // Stores both strings and shows the one for the current language immediately.
        chineseText = newChineseText;
        englishText = newEnglishText;
        UpdateButtonText();
    }

    /// <summary>
    /// 获取当前显示的文本
    /// </summary>
    /// <returns>当前按钮文本</returns>
    public string GetCurrentText()
    {
        // Returns an empty string when no text component was found.
        return buttonText != null ? buttonText.text : "";
    }

    #endregion
}
