using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// 文本弹窗教程UI (TutorialDisplayType.TextPopup)
/// Shows a step's text in the current language on a panel; its button goes on to the next step.
/// Keep this component on an active object, since TutorialManager finds it with FindObjectOfType.
/// </summary>
public class TutorialPopupUI : TutorialUI
{
    [SerializeField] private GameObject panel;
    [SerializeField] private TMP_Text text;
    [SerializeField] private Button continueButton;

    private TutorialStep _currentStep;

    private void Start()
    {
        continueButton.onClick.AddListener(SkipCurrent);

        if (GameManager.Instance != null)
        {
            GameManager.Instance.OnLanguageChanged += OnLanguageChanged;
        }
    }

    private void OnDestroy()
    {
        if (GameManager.Instance != null)
        {
            GameManager.Instance.OnLanguageChanged -= OnLanguageChanged;
        }
    }

    public override void ShowStep(TutorialStep step)
    {
        _currentStep = step;
        panel.SetActive(true);
        UpdateText();
    }

    public override void Hide()
    {
        _currentStep = null;
        panel.SetActive(false);
    }

    public override void SkipCurrent()
    {
        TutorialManager.Instance.NextStep();
    }

    /// <summary>
    /// A language switch while a step is shown rewrites its text.
    /// </summary>
    private void OnLanguageChanged(GameManager.Language language)
    {
        if (_currentStep != null)
        {
            UpdateText();
        }
    }

    private void UpdateText()
    {
        // Chinese when there is no GameManager.
        GameManager.Language language = GameManager.Instance != null ? GameManager.Instance.CurrentLanguage : GameManager.Language.Chinese;
        text.text = _currentStep.description.GetText(language);
    }
}
