/*
 * Keeps one persistent instance that relays animation requests. RequestAnimation raises
 * OnAnimationRequested with a name, and RequestTutorialCompleteAnimation raises the parameterless
 * tutorial-complete event for any subscribed listeners.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 负责处理播放动画事件的管理器
/// 可以接收其他机制发送的动画播放请求
/// </summary>
public class AnimationEventManager : MonoBehaviour
{
    // 单例模式
    public static AnimationEventManager Instance { get; private set; }

    // 动画播放事件
    public UnityEvent<string> OnAnimationRequested = new UnityEvent<string>();

    // 教程完成动画事件
    public UnityEvent OnTutorialCompleteAnimation = new UnityEvent();

    /// <summary>
    /// The first instance survives scene loads; any later one destroys its whole GameObject,
    /// including other components on it.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// 请求播放特定动画
    /// </summary>
    /// <param name="animationName">动画名称</param>
    public void RequestAnimation(string animationName)
    {
        OnAnimationRequested?.Invoke(animationName);
    }

    /// <summary>
    /// 请求播放教程完成动画
    /// </summary>
    public void RequestTutorialCompleteAnimation()
    {
        OnTutorialCompleteAnimation?.Invoke();
    }
}
