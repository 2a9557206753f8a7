using UnityEngine;

/// <summary>
/// 动画接收器 - 监听动画播放事件并应用到动画控制器上
/// </summary>
public class AnimationReceiver : MonoBehaviour
{
    [Header("事件设置")] 
    [SerializeField] private bool listenToTutorialComplete = true; //是否监听教程完成事件

    [Header("动画设置")]
    [SerializeField] private string[] animationNames; //要响应的界面动画列表
    [SerializeField] private Animator animator; //动画控制器引用
    
    [SerializeField] private bool listenToSpecificAnimations; //是否监听特定动画名称
    
    // 初始化组件引用
    private void Start()
    {
        // 获取Animator组件（如果没有手动指定）
        if (animator == null)
        {
            animator = GetComponent<Animator>();
        }
        
        // 注册事件监听
        RegisterEvents();
    }
    
    // 组件启用时注册事件
    private void OnEnable()
    {
        // OnEnable runs before Start, so on the first enable this call and the one in Start both
        // run; RegisterEvents removes the listeners first, so each is added once.
        RegisterEvents();
    }
    
    // 组件禁用时取消事件注册
    private void OnDisable()
    {
        UnregisterEvents();
    }
    
    // 注册事件监听
    private void RegisterEvents()
    {
        // If the manager's Awake has not run yet, nothing is registered here. Start tries once
        // more later.
        if (AnimationEventManager.Instance == null) return;
        UnregisterEvents();

        // 监听教程完成事件
        if (listenToTutorialComplete)
        {
            AnimationEventManager.Instance.OnTutorialCompleteAnimation.AddListener(PlayDefaultAnimation);
        }
        
        // 如果需要监听特定动画名称
        if (listenToSpecificAnimations && animationNames.Length > 0)
        {
            // An empty animationNames list skips the named-request subscription, even when
            // listenToSpecificAnimations is set.
            AnimationEventManager.Instance.OnAnimationRequested.AddListener(OnAnimationRequested);
        }
    }
    
    // 取消事件注册
    private void UnregisterEvents()
    {
        if (AnimationEventManager.Instance == null) return;
        
        // Both listeners are removed whatever the flags say. Removing a listener that was never
        // added has no effect on a UnityEvent.
        AnimationEventManager.Instance.OnTutorialCompleteAnimation.RemoveListener(PlayDefaultAnimation);
        AnimationEventManager.Instance.OnAnimationRequested.RemoveListener(OnAnimationRequested);
    }
    
    // 当接收到特定动画请求时
    private void OnAnimationRequested(string animationName)
    {
        // 检查此动画是否在响应列表中
        foreach (var name in animationNames)
        {
            if (name == animationName)
            {
                PlayAnimation(animationName);
                break;
            }
        }
    }
    
    // 播放默认动画(第一个动画)
    private void PlayDefaultAnimation()
    {
        if(animator != null && animationNames.Length > 0)
        {
            // The first entry doubles as the tutorial-complete animation, so list order matters.
            animator.Play(animationNames[0]);
        }
    }
    
    // 播放指定动画
    private void PlayAnimation(string animationName)
    {
        if(animator != null)
        {
            animator.Play(animationName);
        }
    }
}
