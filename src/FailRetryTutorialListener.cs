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
        // 3 failures and at least two steps.
        if (failRetryTutorialData == null) return;
        
        // 如果失败超过2次，可以增强教程提示
        if (failCount >= 3 && failRetryTutorialData.steps.Count >= 2)
        {
            // 修改第二步的描述，更强调重试
            var secondStep = failRetryTutorialData.steps[1];
            
            // 3 or 4 failures get the "third failure" hint; 5 or more get the strategy hint. The
            // empty branch is not reached here, because failCount is already at least 3.
            string enhancedHint = failCount >= 5 
                ? "\n\n你已经失败了很多次，要不要试试换个策略？" 
                : failCount >= 3 
                    ? "\n\n这是你第三次失败了，需要帮助吗？" 
                    : "";
            
            secondStep.SetDescription($"这是你第{failCount}次尝试了，再试一次吧！{enhancedHint}", 
                // 对应英文版本
                $"This is your {failCount}th attempt. Try again!{enhancedHint}");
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
