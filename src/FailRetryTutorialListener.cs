using System.Collections.Generic;
using UnityEngine;
using zFrame.Event;

/// <summary>
/// 失败重试教程监听器
/// 监听FailRetry事件，在特定条件下触发教程
/// </summary>
public class FailRetryTutorialListener : MonoBehaviour
{
    [Header("触发设置")]
    [SerializeField] private bool listenToGameEvents = true;

    /// <summary>
    /// Compared with &gt;=, so the default of 1 triggers on every failure. A value of 0 or less
    /// triggers on any event.
    /// </summary>
    [SerializeField] private int failCountToTrigger = 1; //失败多少次后触发教程
    
    [Header("教程配置")]
    [SerializeField] private TutorialData failRetryTutorialData;

    // 各第二步的原始描述；教程数据跨场景共享，监听器随场景重建，所以用静态表保存
    private static readonly Dictionary<TutorialStep, LocalizedText> originalDescriptions = new Dictionary<TutorialStep, LocalizedText>();
    
    // 在启用时注册事件监听
    private void OnEnable()
    {
        // OnDisable checks the same flag, so keep it unchanged while enabled.
        if (listenToGameEvents)
        {
            // 监听失败重试事件
            EventManager.AddListener(GameEvent.FailRetry, OnFailRetry);
        }
    }
    
    // 在禁用时注销事件监听
    private void OnDisable()
    {
        if (listenToGameEvents)
        {
            // 移除失败重试事件监听
            EventManager.DelListener(GameEvent.FailRetry, OnFailRetry);
        }
    }
    
    // 处理失败重试事件
    private void OnFailRetry(BaseEventArgs args)
    {
        // 获取失败重试事件参数
        if (args is FailRetryEventArgs failArgs)
        {
            // 检查是否达到触发条件
            if (failArgs.ConsecutiveFails >= failCountToTrigger)
            {
                // Every event at or above the threshold triggers again; nothing limits it to once.
                TriggerFailRetryTutorial(failArgs);
            }
        }
    }
    
    // 触发失败重试教程
    private void TriggerFailRetryTutorial(FailRetryEventArgs failArgs)
    {
        // 检查是否已配置教程数据
        if (failRetryTutorialData != null && TutorialManager.Instance != null)
        {
            // 动态调整教程内容
            AdjustTutorialBasedOnFailCount(failArgs.ConsecutiveFails);
            
            // 触发教程
            TutorialManager.Instance.TriggerTutorial(failRetryTutorialData);
            
            Debug.Log($"触发失败重试教程，连续失败次数: {failArgs.ConsecutiveFails}");
        }
    }
    
    // 根据失败次数调整教程
    private void AdjustTutorialBasedOnFailCount(int failCount)
    {
        // Runs before TriggerTutorial so the tutorial shows the rewritten text. It needs at least
        // two steps; from 3 failures on step 2 is rewritten, below 3 its original text is restored.
        if (failRetryTutorialData == null || failRetryTutorialData.steps.Count < 2) return;

        var secondStep = failRetryTutorialData.steps[1];
        // 首次见到时记下原始描述，以便之后恢复
        if (!originalDescriptions.TryGetValue(secondStep, out var original))
        {
            original = new LocalizedText { chinese = secondStep.description.chinese, english = secondStep.description.english };
            originalDescriptions[secondStep] = original;
        }
        
        // 如果失败超过2次，可以增强教程提示
        if (failCount >= 3)
        {
            // 修改第二步的描述，更强调重试
            // 3 or 4 failures get a hint naming that failure; 5 or more get the strategy hint. The
            // empty branch is not reached here, because failCount is already at least 3.
            string enhancedHint = failCount >= 5 
                ? "\n\n你已经失败了很多次，要不要试试换个策略？" 
                : failCount >= 3 
                    ? $"\n\n这是你第{(failCount == 3 ? "三" : "四")}次失败了，需要帮助吗？" 
                    : "";
            // 英文序数后缀：1st、2nd、3rd、4th、11th、12th、13th、21st…
            string suffix = failCount % 100 is 11 or 12 or 13 ? "th"
                : (failCount % 10) switch { 1 => "st", 2 => "nd", 3 => "rd", _ => "th" };
            
            secondStep.SetDescription($"这是你第{failCount}次尝试了，再试一次吧！{enhancedHint}", 
                // 对应英文版本
                $"This is your {failCount}{suffix} attempt. Try again!{enhancedHint}");
        }
        else
        {
            // 失败次数较少时恢复原始描述，避免显示上次改写的旧次数
            secondStep.SetDescription(original.chinese, original.english);
        }
    }
    
    // 供外部调用的方法，用于手动触发教程
    public void TriggerTutorialManually(int fakeFailCount = 1)
    {
        // 创建模拟的失败重试事件参数
        var failArgs = EventManager.Allocate<FailRetryEventArgs>();
        // Goes through OnFailRetry, so a fakeFailCount below failCountToTrigger shows nothing.
        failArgs.Config(fakeFailCount, 2);
        
        // 手动处理
        OnFailRetry(failArgs);
    }
}
