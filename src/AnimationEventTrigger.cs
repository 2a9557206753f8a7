/*
 * Builds an AnimationEventArgs from serialized settings and sends it through the zFrame event
 * system. It fires automatically on enable or start, optionally after a delay, or when one of its
 * public trigger methods is called. The chosen parameter type decides what value travels with the
 * animation name.
 */
using UnityEngine;
using zFrame.Event;

/// <summary>
/// 动画事件触发器 - 可直接挂载在物体上，监听特定事件并触发动画
/// </summary>
public class AnimationEventTrigger : MonoBehaviour
{
    [Header("触发设置")]
    [SerializeField] private bool triggerOnStart = false;
    [SerializeField] private bool triggerOnEnable = false;
    [SerializeField] private float delay = 0f;
    /// <summary>
    /// Passed as the event's target; EventAnimationPlayer treats a null target as addressed to
    /// every listener.
    /// </summary>
    [SerializeField] private GameObject targetObject;

    [Header("动画配置")]
    [SerializeField] private string animationName = "PlayAnimation";
    [Header("参数配置")]
    [SerializeField] private AnimationParameterType parameterType = AnimationParameterType.None;
    [SerializeField] private bool boolValue = true;
    [SerializeField] private float floatValue = 1f;
    [SerializeField] private int intValue = 1;
    
    // 参数类型枚举
    private enum AnimationParameterType
    {
        None,
        Bool,
        Float,
        Int,
        Trigger
    }
    
    // 初始化
    private void OnEnable()
    {
        // If both triggerOnEnable and triggerOnStart are set, the first activation sends the event
        // twice, since OnEnable runs before Start.
        if (triggerOnEnable)
        {
            // A delay of zero or less sends at once; a positive one schedules the call through
            // Invoke.
            if (delay > 0)
            {
                Invoke(nameof(TriggerAnimationEvent), delay);
            }
            else
            {
                TriggerAnimationEvent();
            }
        }
    }
    
    private void Start()
    {
        if (triggerOnStart)
        {
            if (delay > 0)
            {
                Invoke(nameof(TriggerAnimationEvent), delay);
            }
            else
            {
                TriggerAnimationEvent();
            }
        }
    }
    
    /// <summary>
    /// 触发动画事件
    /// </summary>
    public void TriggerAnimationEvent()
    {
        // 创建动画事件参数
        AnimationEventArgs animArgs = EventManager.Allocate<AnimationEventArgs>();
        
        object animationParam = null;
        // 根据设置参数类型创建参数
        switch (parameterType)
        {
            case AnimationParameterType.Bool:
                animationParam = boolValue;
                break;
            case AnimationParameterType.Float:
                animationParam = floatValue;
                break;
            case AnimationParameterType.Int:
                animationParam = intValue;
                break;
            case AnimationParameterType.Trigger:
                // EventAnimationPlayer checks for this literal string and then calls SetTrigger
                // with animationName as the parameter name.
                animationParam = "Trigger";
                break;
            default:
                animationParam = null;
                break;
        }
        
        // 使用完整参数配置
        animArgs.Config(animationName, targetObject, animationParam);
        
        // 发送事件
        animArgs.Invoke();
    }
    
    /// <summary>
    /// 为外部脚本提供的触发方法
    /// </summary>
    /// <param name="animName">动画名称</param>
    public void TriggerAnimation(string animName)
    {
        AnimationEventArgs animArgs = EventManager.Allocate<AnimationEventArgs>();
        // Sends only a name and target, without the serialized parameter settings.
        animArgs.Config(animName, targetObject);
        animArgs.Invoke();
    }
}
