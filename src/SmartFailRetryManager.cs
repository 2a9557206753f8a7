/*
 * Chooses which tutorial to show after a failed attempt. When GameStateManager enters Failed, a
 * reason string and the current time are recorded. When the later FailRetry event arrives, the
 * tutorial mapped to that reason is used if it was recorded within the time window; otherwise the
 * general one is used. The reason is cleared after each retry event, so it applies to one retry.
 */
using UnityEngine;
using System.Collections.Generic;
using zFrame.Event;

/// <summary>
/// 智能失败重试管理器
/// 根据失败原因提供具体教程，提升玩家体验
/// </summary>
public class SmartFailRetryManager : MonoBehaviour
{
    [Header("教程配置")]
    [SerializeField] private TutorialData generalFailTutorial;
    [SerializeField] private List<SpecificFailTutorial> specificTutorials;

    [Header("设置")]
    [SerializeField] private bool enableSmartDetection = true;
    /// <summary>
    /// Seconds of Time.time allowed between the recorded failure and the retry event. With
    /// GameManager's default 5-second delay and this default of 5, a failure at t=10 and a retry at
    /// t=15 give 5 ≤ 5, so the specific tutorial is used.
    /// </summary>
    [SerializeField] private float failDetectionTimeWindow = 5f;

    private Dictionary<string, TutorialData> _specificTutorialDict = new Dictionary<string, TutorialData>();
    private float _lastFailTime = 0f;
    private string _lastFailReason = "";

    /// <summary>
    /// 特定失败教程配置
    /// </summary>
    [System.Serializable]
    public class SpecificFailTutorial
    {
        public string failReason;
        public TutorialData tutorialData;
    }

    private void Start()
    {
        InitializeSpecificTutorials();

        // 订阅游戏失败事件
        if (GameStateManager.Instance != null)
        {
            // This is subscribed in Start, so it exists only if GameStateManager.Instance was
            // created by then.
            GameStateManager.Instance.OnGameFailed += OnGameFailed;
        }

        // 订阅失败重试事件
        EventManager.AddListener(GameEvent.FailRetry, OnFailRetry);
    }

    private void OnDestroy()
    {
        // 取消订阅事件
        if (GameStateManager.Instance != null)
        {
            GameStateManager.Instance.OnGameFailed -= OnGameFailed;
        }
        EventManager.DelListener(GameEvent.FailRetry, OnFailRetry);
    }

    /// <summary>
    /// 初始化特定失败教程字典
    /// </summary>
    private void InitializeSpecificTutorials()
    {
        foreach (var item in specificTutorials)
        {
            if (!string.IsNullOrEmpty(item.failReason) && item.tutorialData != null)
            {
                // Indexer assignment means a later entry with the same reason replaces an earlier
                // one. Entries with an empty reason or no tutorial are skipped.
                _specificTutorialDict[item.failReason] = item.tutorialData;
            }
        }
    }

    /// <summary>
    /// 记录失败原因
    /// </summary>
    /// <param name="reason">失败原因</param>
    public void RecordFailReason(string reason)
    {
        _lastFailReason = reason;
        _lastFailTime = Time.time;
    }

    /// <summary>
    /// 游戏失败回调
    /// </summary>
    private void OnGameFailed()
    {
        // With detection off, no reason is recorded on failure. The general tutorial is then used
        // unless RecordFailReason was called from elsewhere.
        if (enableSmartDetection)
        {
            AnalyzeFailReason();
        }
    }

    /// <summary>
    /// 失败重试事件回调
    /// </summary>
    /// <param name="args">事件参数</param>
    private void OnFailRetry(BaseEventArgs args)
    {
        if (args is FailRetryEventArgs failRetryArgs)
        {
            // 触发智能教程
            TriggerSmartTutorial(failRetryArgs);
        }
    }

    /// <summary>
    /// 分析失败原因
    /// </summary>
    private void AnalyzeFailReason()
    {
        // Every detected failure is recorded under the single key StaminaDepleted. Through this
        // path, only a specificTutorials entry with that exact key can match.
        RecordFailReason("StaminaDepleted");
    }

    /// <summary>
    /// 触发智能教程
    /// </summary>
    /// <param name="failArgs">失败重试事件参数</param>
    private void TriggerSmartTutorial(FailRetryEventArgs failArgs)
    {
        // Falls back to generalFailTutorial; if that is null, nothing is shown. The recorded
        // reason is cleared at the end either way, so a stale reason never applies to a later
        // retry.
        TutorialData tutorialToTrigger = generalFailTutorial;

        // 检查是否有特定失败原因的教程
        if (Time.time - _lastFailTime <= failDetectionTimeWindow && 
            !string.IsNullOrEmpty(_lastFailReason) && 
            _specificTutorialDict.TryGetValue(_lastFailReason, out var specificTutorial))
        {
            tutorialToTrigger = specificTutorial;
            Debug.Log($"使用特定失败教程: {_lastFailReason}");
        }

        // 触发教程
        if (tutorialToTrigger != null && TutorialManager.Instance != null)
        {
            TutorialManager.Instance.TriggerTutorial(tutorialToTrigger);
        }

        // 清空失败原因记录
        _lastFailReason = "";
    }
}
