/*
 * Plays animations on one Animator in response to two zFrame events. Generic PlayAnimation
 * requests are filtered by target object and an optional whitelist; TutorialCompleted
 * notifications are looked up by tutorial ID in a dictionary built from the serialized list at
 * Start. Both paths end in PlayAnimation, which either sets an Animator parameter of the same name
 * or plays a state directly. The runtime add and remove methods keep the dictionary and the list
 * in step, so a rebuild in Start keeps their changes.
 */
using System.Collections.Generic;
using UnityEngine;
using zFrame.Event;

/// <summary>
/// 事件动画播放器 - 挂载在物体上，监听事件并播放动画
/// </summary>
public class EventAnimationPlayer : MonoBehaviour
{
    [Header("动画设置")]
    [SerializeField] private Animator animator;
    [Header("事件监听")]
    [SerializeField] private bool listenToAnimationEvents = true;
    [SerializeField] private bool listenToTutorialEvents = true;
    /// <summary>
    /// A null or empty array accepts every name; otherwise only the listed names pass
    /// OnPlayAnimationRequested.
    /// </summary>
    [SerializeField] private string[] supportedAnimations; // 支持的动画名称列表
    
    [Header("教程动画映射")]
    [Tooltip("教程ID与动画的映射关系")]
    [SerializeField] private List<TutorialAnimationMapping> tutorialAnimations = new List<TutorialAnimationMapping>();
    
    [Header("默认设置")]
    [Tooltip("没有匹配教程ID时播放的默认动画（可选）")]
    [SerializeField] private string defaultTutorialCompleteAnimation;
    
    // 动画参数配置类
    [System.Serializable]
    public class AnimationParameter
    {
        [Tooltip("参数类型")]
        public ParameterType type;
        
        [Tooltip("布尔值参数")]
        public bool boolValue;
        
        [Tooltip("浮点数参数")]
        public float floatValue;
        
        [Tooltip("整数参数")]
        public int intValue;
        
        /// <summary>
        /// 获取参数值
        /// </summary>
        public object GetParameter()
        {
            // Returns a boxed value whose runtime type picks the Animator call in PlayAnimation.
            // Trigger maps to the string "Trigger"; None maps to null, which falls back to
            // Animator.Play.
            switch (type)
            {
                case ParameterType.Bool:
                    return boolValue;
                case ParameterType.Float:
                    return floatValue;
                case ParameterType.Int:
                    return intValue;
                case ParameterType.Trigger:
                    return "Trigger";
                default:
                    return null;
            }
        }
        
        // 参数类型枚举
        public enum ParameterType
        {
            None,
            Bool,
            Float,
            Int,
            Trigger
        }
    }
    
    // 教程动画映射配置类
    [System.Serializable]
    public class TutorialAnimationMapping
    {
        [Tooltip("教程ID")]
        public string tutorialId;
        
        [Tooltip("该教程完成时播放的动画")]
        public string animationName;
        
        [Tooltip("动画参数（可选）")]
        public AnimationParameter parameter;
    }
    
    // 用于快速查找的字典（运行时构建）
    private Dictionary<string, TutorialAnimationMapping> _tutorialAnimationMap;
    
    // 初始化
    private void OnEnable()
    {
        // OnEnable runs before Start, so listening begins while _tutorialAnimationMap is still
        // null. A tutorial event arriving in that window gets the default animation or none.
        RegisterEventListeners();
    }
    
    private void OnDisable()
    {
        UnregisterEventListeners();
    }
    
    // 开始时获取组件
    private void Start()
    {
        // 获取动画组件
        if (animator == null)
        {
            animator = GetComponent<Animator>();
        }
        
        // 构建教程动画映射字典
        InitializeTutorialAnimationMap();
        
        // 注册事件监听
        RegisterEventListeners();
    }
    
    /// <summary>
/// 初始化教程动画映射字典
/// </summary>
private void InitializeTutorialAnimationMap()
{
    _tutorialAnimationMap = new Dictionary<string, TutorialAnimationMapping>();
    
    // Entries with empty IDs are skipped; for duplicates the later row overwrites the earlier,
    // e.g. two "intro" rows keep the second.
    foreach (var mapping in tutorialAnimations)
    {
        if (!string.IsNullOrEmpty(mapping.tutorialId))
        {
            if (_tutorialAnimationMap.ContainsKey(mapping.tutorialId))
            {
                Debug.LogWarning($"EventAnimationPlayer: 重复的教程ID '{mapping.tutorialId}'，将使用最后一个配置");
            }
            _tutorialAnimationMap[mapping.tutorialId] = mapping;
        }
    }
    
    Debug.Log($"EventAnimationPlayer: 已加载 {_tutorialAnimationMap.Count} 个教程动画映射");
}
    
    // 注册事件监听
    private void RegisterEventListeners()
    {
        // 监听通用动画播放事件
        if (listenToAnimationEvents)
        {
            EventManager.AddListener(GameEvent.PlayAnimation, OnPlayAnimationRequested);
        }
        
        // 监听教程完成事件
        if (listenToTutorialEvents)
        {
            EventManager.AddListener(GameEvent.TutorialCompleted, OnTutorialCompleted);
        }
    }
    
    // 取消事件注册
    private void UnregisterEventListeners()
    {
        // 移除通用动画播放监听
        if (listenToAnimationEvents)
        {
            EventManager.DelListener(GameEvent.PlayAnimation, OnPlayAnimationRequested);
        }
        
        // 移除教程完成监听
        if (listenToTutorialEvents)
        {
            EventManager.DelListener(GameEvent.TutorialCompleted, OnTutorialCompleted);
        }
    }
    
    // 处理动画播放请求
    private void OnPlayAnimationRequested(BaseEventArgs args)
    {
        // Arguments of any other type are ignored.
        if (args is AnimationEventArgs animArgs)
        {
            // 检查目标对象是否匹配
            if (animArgs.TargetObject != null && animArgs.TargetObject != gameObject)
            {
                return; // 不是发给自己的
            }
            
            // 检查是否支持该动画
            if (supportedAnimations != null && supportedAnimations.Length > 0)
            {
                bool isSupported = false;
                foreach (var anim in supportedAnimations)
                {
                    if (anim == animArgs.AnimationName)
                    {
                        isSupported = true;
                        break;
                    }
                }
                
                if (!isSupported)
                {
                    return; // 不支持该动画
                }
            }
            
            // 播放动画
            PlayAnimation(animArgs.AnimationName, animArgs.Parameter);
        }
    }
    
    // 处理教程完成事件
    private void OnTutorialCompleted(BaseEventArgs args)
    {
        if (args is TutorialEventArgs tutorialArgs)
        {
            string tutorialId = tutorialArgs.TutorialId;
            
            // 查找对应的动画映射
            if (_tutorialAnimationMap != null && _tutorialAnimationMap.TryGetValue(tutorialId, out var mapping))
            {
                // 播放对应的动画
                PlayAnimation(mapping.animationName, mapping.parameter.GetParameter());
                Debug.Log($"EventAnimationPlayer: 教程 '{tutorialId}' 完成，播放动画 '{mapping.animationName}'");
            }
            else if (!string.IsNullOrEmpty(defaultTutorialCompleteAnimation))
            {
                // 没有找到映射，使用默认动画（可选）
                PlayAnimation(defaultTutorialCompleteAnimation);
                Debug.Log($"EventAnimationPlayer: 教程 '{tutorialId}' 完成，播放默认动画 '{defaultTutorialCompleteAnimation}'");
            }
            else
            {
                Debug.Log($"EventAnimationPlayer: 教程 '{tutorialId}' 完成，但没有配置对应的动画");
            }
        }
    }
    
    // 播放动画
    private void PlayAnimation(string animationName, object parameter = null)
    {
        // Both guards log a warning and return without touching the Animator.
        if (animator == null)
        {
            Debug.LogWarning($"EventAnimationPlayer: Animator not found on {gameObject.name}");
            return;
        }
        
        if (string.IsNullOrEmpty(animationName))
        {
            Debug.LogWarning("EventAnimationPlayer: Animation name is empty");
            return;
        }
        
        // 根据参数类型播放动画
        if (parameter != null)
        {
            // 布尔类型参数
            if (parameter is bool boolParam)
            {
                animator.SetBool(animationName, boolParam);
            }
            // 浮点类型参数
            else if (parameter is float floatParam)
            {
                animator.SetFloat(animationName, floatParam);
            }
            // 整数类型参数
            else if (parameter is int intParam)
            {
                animator.SetInteger(animationName, intParam);
            }
            // 触发器类型参数
            else if (parameter is string triggerParam && triggerParam == "Trigger")
            {
                animator.SetTrigger(animationName);
            }
            else
            {
                // 默认播放方式
                animator.Play(animationName);
            }
        }
        else
        {
            // 直接播放动画
            animator.Play(animationName);
        }
        
        Debug.Log($"EventAnimationPlayer: Playing animation '{animationName}' on {gameObject.name}");
    }
    
    /// <summary>
    /// 请求播放动画（外部可调用）
    /// </summary>
    /// <param name="animationName">动画名称</param>
    public void RequestAnimation(string animationName)
    {
        // Plays the name as a state directly, skipping the whitelist, parameter handling and
        // logging used by the event path.
        if (animator != null)
        {
            animator.Play(animationName);
        }
    }
    
    /// <summary>
    /// 动态添加教程动画映射（运行时调用）
    /// </summary>
    public void AddTutorialAnimation(string tutorialId, string animationName, AnimationParameter parameter = null)
    {
        if (string.IsNullOrEmpty(tutorialId) || string.IsNullOrEmpty(animationName))
        {
            Debug.LogWarning("EventAnimationPlayer: 教程ID和动画名不能为空");
            return;
        }
        
        // When this runs before Start, the map is created early. Start then rebuilds it from
        // tutorialAnimations, which already holds the new entry, so the mapping is kept.
        if (_tutorialAnimationMap == null)
        {
            _tutorialAnimationMap = new Dictionary<string, TutorialAnimationMapping>();
        }
        
        // A missing parameter becomes a fresh AnimationParameter whose type defaults to None, so
        // the mapping plays as a state.
        var newMapping = new TutorialAnimationMapping
        {
            tutorialId = tutorialId,
            animationName = animationName,
            parameter = parameter ?? new AnimationParameter()
        };
        
        _tutorialAnimationMap[tutorialId] = newMapping;
        
        // 同时更新列表（用于显示）
        tutorialAnimations.RemoveAll(m => m.tutorialId == tutorialId);
        // Existing rows for the ID were removed just before, so the list holds one entry for it,
        // now at the end.
        tutorialAnimations.Add(newMapping);
    }
    
    /// <summary>
    /// 移除教程动画映射
    /// </summary>
    public void RemoveTutorialAnimation(string tutorialId)
    {
        // The list is updated even before the map exists, so Start's rebuild does not load this ID.
        if (_tutorialAnimationMap != null)
        {
            _tutorialAnimationMap.Remove(tutorialId);
        }
        tutorialAnimations.RemoveAll(m => m.tutorialId == tutorialId);
    }
    
    /// <summary>
    /// 获取所有配置的教程ID
    /// </summary>
    public List<string> GetAllTutorialIds()
    {
        var ids = new List<string>();
        // Reads the serialized list rather than the map, so an ID entered twice in the Inspector
        // appears once per row.
        foreach (var mapping in tutorialAnimations)
        {
            if (!string.IsNullOrEmpty(mapping.tutorialId))
            {
                ids.Add(mapping.tutorialId);
            }
        }
        return ids;
    }
}
