/*
 * Base for objects used by holding an interaction for a set time: an interaction starts, adds up
 * the elapsed seconds passed to UpdateInteraction and completes once the total reaches
 * _interactionDuration, or is cancelled and reset. Each instance registers with the scene's
 * InteractionManager in Start and unregisters in OnDestroy, and range checks use plain 3D
 * distance. An optional prompt prefab is spawned to follow the object, shown or hidden through
 * ShowUIPrompt, with its text picked from English and Chinese strings by GameManager's current
 * language. The subscription to language changes is kept in step with enable and disable.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;

namespace Pseudo3DTerrain
{
    /// <summary>
    /// 可交互对象的基类 - 3D流程版本
    /// </summary>
    public class Interactable : MonoBehaviour
    {
        [Header("交互设置")]
        [SerializeField] protected float _interactionDuration = 1.5f; // 交互所需时长（秒）
        [SerializeField] protected float _interactionRange = 2.0f;     // 交互范围（使用3D世界单位）
        [SerializeField] protected bool _requiresContinuousHold = true; // 是否需要持续按住
        [SerializeField] protected string _engPromptText = "Press E to Interact";  // 英文交互提示文字
        /// <summary>
        /// Used when the language is Chinese, and as the fallback when the English text is null or
        /// empty.
        /// </summary>
        [SerializeField] protected string _cnPromptText = "按 E 交互";  // 中文交互提示文字（向后兼容）
        /// <summary>
        /// World-space offset from the object where the prompt is spawned; it is also handed to
        /// UIFollower for tracking.
        /// </summary>
        [SerializeField] protected Vector3 _uiOffset = new Vector3(0, 2, 0); // UI提示偏移位置
        [SerializeField] protected bool _showRangeGizmo = true; // 是否在编辑器中显示范围辅助线
        
        [Header("UI提示")]
        [SerializeField] protected GameObject _uiPromptPrefab; // UI提示预制体
        
        [Header("事件")]
        public UnityEvent onInteractionStarted;    // 交互开始时触发
        public UnityEvent onInteractionCompleted;  // 交互完成时触发
        public UnityEvent onInteractionCancelled;  // 交互取消时触发
        
        [Header("视觉反馈")]
        [SerializeField] protected GameObject _highlightEffect; // 高亮效果对象
        
        // 属性访问器
        public float InteractionDuration => _interactionDuration;
        public float InteractionRange => _interactionRange;
        public bool RequiresContinuousHold => _requiresContinuousHold;
        public bool IsBeingInteracted => _isBeingInteracted;
        /// <summary>
        /// Follows activeInHierarchy, so a disabled parent makes this false as well.
        /// </summary>
        public bool IsActive => gameObject.activeInHierarchy;
        public bool ShowUIPrompt 
        { 
            get => _showUIPrompt; 
            set { 
                // Visibility is pushed only on a real change; the false default matches the prompt
                // being hidden in InitializeUIPrompt.
                if (_showUIPrompt != value) {
                    _showUIPrompt = value;
                    UpdateUIPrompt();
                }
            } 
        }
        
        public string EngPromptText => _engPromptText;
        public string CnPromptText => _cnPromptText;
        
        // 交互状态跟踪
        protected bool _isBeingInteracted = false;
        /// <summary>
        /// Seconds accumulated in the current interaction; reset to 0 on start, cancel and
        /// complete.
        /// </summary>
        protected float _interactionProgress = 0f;
        protected GameObject _uiPromptInstance;
        protected bool _showUIPrompt = false;
        protected UIFollower _uiFollower;
        protected TMP_Text _promptTextComponent; // 缓存UI提示的文本组件
        /// <summary>
        /// Guards against adding OnLanguageChanged twice, since both OnEnable and Start try to
        /// subscribe and OnEnable runs first on a fresh object.
        /// </summary>
        protected bool _isSubscribedToLanguageEvents = false; // 是否已订阅语言变化事件
        
        // 交互进度属性
        public float InteractionProgress => _interactionProgress;
        /// <summary>
        /// With a duration of 0 this is true straight away, since progress starts at 0.
        /// </summary>
        public bool IsInteractionComplete => _interactionProgress >= _interactionDuration;
        /// <summary>
        /// A zero or negative duration yields 0; otherwise 0.75 s of 1.5 s gives 0.5, and values
        /// past the duration clamp to 1.
        /// </summary>
        public float InteractionProgressPercentage => _interactionDuration > 0 ? Mathf.Clamp01(_interactionProgress / _interactionDuration) : 0f;
        
        /// <summary>
        /// The prompt is built before its text is set because UpdatePromptText needs the instance;
        /// the earlier OnEnable call finds no instance on first activation and changes nothing.
        /// </summary>
        protected virtual void Start()
        {
            // 初始化高亮效果
            if (_highlightEffect != null)
            {
                _highlightEffect.SetActive(false);
            }
            
            // 初始化UI提示（若有预制体）
            InitializeUIPrompt();
            
            // 设置初始提示文本
            UpdatePromptText();
            
            // 订阅语言变更事件（OnEnable已订阅时不再重复订阅）
            if (!_isSubscribedToLanguageEvents)
            {
                // Retries here in case GameManager.Instance was still null when OnEnable ran.
                SubscribeToLanguageEvents();
            }
            
            // 注册到交互管理器
            RegisterWithManager();
        }
        
        /// <summary>
        /// 初始化UI提示
        /// </summary>
        protected virtual void InitializeUIPrompt()
        {
            if (_uiPromptPrefab != null)
            {
                // The prompt is spawned without a parent at the offset position; a UIFollower,
                // added if the prefab has none, is given this transform and offset to track.
                _uiPromptInstance = Instantiate(_uiPromptPrefab, transform.position + _uiOffset, Quaternion.identity);
                _uiFollower = _uiPromptInstance.GetComponent<UIFollower>();
                if (_uiFollower == null)
                {
                    _uiFollower = _uiPromptInstance.AddComponent<UIFollower>();
                }
                _uiFollower.SetTarget(transform, _uiOffset);
                
                // 缓存UI提示的文本组件
                _promptTextComponent = _uiPromptInstance.GetComponentInChildren<TMP_Text>();
                if (_promptTextComponent == null)
                {
                    Debug.LogWarning($"交互物体 {name} 的UI提示预制体中没有找到TMP_Text组件");
                }
                
                // Starts hidden, matching _showUIPrompt's false default so the first ShowUIPrompt
                // = true takes effect.
                _uiFollower.SetVisibility(false);
            }
        }
        
        /// <summary>
        /// 订阅语言变更事件
        /// </summary>
        protected virtual void SubscribeToLanguageEvents()
        {
            if (GameManager.Instance != null)
            {
                GameManager.Instance.OnLanguageChanged += OnLanguageChanged;
                // The flag is set only on success, so a later Start or OnEnable tries again.
                _isSubscribedToLanguageEvents = true;
            }
            else
            {
                _isSubscribedToLanguageEvents = false;
                // 如果GameManager还未初始化，稍后重试
            }
        }
        
        /// <summary>
        /// 取消语言变更事件订阅
        /// </summary>
        protected virtual void UnsubscribeFromLanguageEvents()
        {
            // Removes the handler only when it was added, so calling this from both OnDisable and
            // OnDestroy removes it once.
            if (GameManager.Instance != null && _isSubscribedToLanguageEvents)
            {
                GameManager.Instance.OnLanguageChanged -= OnLanguageChanged;
                _isSubscribedToLanguageEvents = false;
            }
        }
        
        /// <summary>
        /// 语言变更时的回调
        /// </summary>
        /// <param name="newLanguage">新的语言设置</param>
        protected virtual void OnLanguageChanged(GameManager.Language newLanguage)
        {
            UpdatePromptText();
        }
        
        /// <summary>
        /// 更新UI提示文本以匹配当前语言
        /// </summary>
        public virtual void UpdatePromptText()
        {
            // 确保文本组件被缓存
            if (_promptTextComponent == null && _uiPromptInstance != null)
            {
                _promptTextComponent = _uiPromptInstance.GetComponentInChildren<TMP_Text>();
            }
            
            // 更新已存在的UI提示文本
            if (_promptTextComponent != null)
            {
                // The text component is looked up lazily if it wasn't cached; without a prompt
                // instance nothing happens.
                _promptTextComponent.text = GetCurrentLanguagePromptText();
            }
        }

        /// <summary>
        /// 获取当前语言的提示文本
        /// </summary>
        public virtual string GetCurrentLanguagePromptText()
        {
            if (GameManager.Instance != null)
            {
                // Each language falls back to the other string when its own is null or empty; any
                // other enum value returns the English text as it is, even if empty.
                switch (GameManager.Instance.CurrentLanguage)
                {
                    case GameManager.Language.Chinese:
                        // 如果中文文本为空，则回退到英文
                        return string.IsNullOrEmpty(_cnPromptText) ? _engPromptText : _cnPromptText;
                        
                    case GameManager.Language.English:
                        // 如果英文文本为空，则回退到中文
                        return string.IsNullOrEmpty(_engPromptText) ? _cnPromptText : _engPromptText;
                        
                    default:
                        // 默认返回英文
                        return _engPromptText;
                }
            }
            else
            {
                // 如果GameManager不存在，优先返回英文文本，若为空则返回中文文本
                return string.IsNullOrEmpty(_engPromptText) ? _cnPromptText : _engPromptText;
            }
        }
        
        /// <summary>
        /// 动态设置多语言提示文本
        /// </summary>
        /// <param name="englishText">英文提示文本</param>
        /// <param name="chineseText">中文提示文本</param>
        public virtual void SetMultiLanguagePrompt(string englishText, string chineseText)
        {
            // Both strings are replaced as given, and a live prompt shows the new text at once.
            _engPromptText = englishText;
            _cnPromptText = chineseText;
            
            UpdatePromptText();
        }
        
        /// <summary>
        /// 动态设置英文提示文本
        /// </summary>
        /// <param name="text">英文提示文本</param>
        public virtual void SetEnglishPrompt(string text)
        {
            _engPromptText = text;
            UpdatePromptText();
        }
        
        /// <summary>
        /// 动态设置中文提示文本
        /// </summary>
        /// <param name="text">中文提示文本</param>
        public virtual void SetChinesePrompt(string text)
        {
            _cnPromptText = text;
            UpdatePromptText();
        }
        
        /// <summary>
        /// 更新UI提示的可见性
        /// </summary>
        protected virtual void UpdateUIPrompt()
        {
            if (_uiFollower != null)
            {
                // UIFollower handles visibility when present; otherwise the prompt GameObject
                // itself is toggled.
                _uiFollower.SetVisibility(_showUIPrompt);
            }
            else if (_uiPromptInstance != null)
            {
                _uiPromptInstance.SetActive(_showUIPrompt);
            }
        }
        
        /// <summary>
        /// 开始交互
        /// </summary>
        public virtual void StartInteraction()
        {
            // A second start while one is running is ignored, so progress isn't reset mid-hold.
            if (_isBeingInteracted) return;
            
            _isBeingInteracted = true;
            _interactionProgress = 0f;
            
            // 触发交互开始事件
            onInteractionStarted?.Invoke();
            
            // 激活高亮效果
            if (_highlightEffect != null)
            {
                _highlightEffect.SetActive(true);
            }
            
            // 隐藏UI提示
            ShowUIPrompt = false;
        }
        
        /// <summary>
        /// 更新交互进度
        /// </summary>
        public virtual void UpdateInteraction(float deltaTime)
        {
            // Completion fires on the call whose total reaches the duration: duration 1.5 with
            // steps of 0.4 completes on the fourth call at 1.6.
            if (!_isBeingInteracted) return;
            
            _interactionProgress += deltaTime;
            
            if (_interactionProgress >= _interactionDuration)
            {
                CompleteInteraction();
            }
        }
        
        /// <summary>
        /// 取消交互
        /// </summary>
        public virtual void CancelInteraction()
        {
            // Only a running interaction can be cancelled, so onInteractionCancelled fires at most
            // once per start.
            if (!_isBeingInteracted) return;
            
            _isBeingInteracted = false;
            _interactionProgress = 0f;
            
            // 触发交互取消事件
            onInteractionCancelled?.Invoke();
            
            // 移除高亮效果
            if (_highlightEffect != null)
            {
                _highlightEffect.SetActive(false);
            }
        }
        
        /// <summary>
        /// 完成交互
        /// </summary>
        protected virtual void CompleteInteraction()
        {
            // State is cleared before onInteractionCompleted is raised, so listeners already see
            // IsBeingInteracted as false and progress as 0.
            _isBeingInteracted = false;
            _interactionProgress = 0f;
            
            // 触发交互完成事件
            onInteractionCompleted?.Invoke();
            
            // 移除高亮效果
            if (_highlightEffect != null)
            {
                _highlightEffect.SetActive(false);
            }
            
            // 隐藏UI提示
            ShowUIPrompt = false;
        }
        
        /// <summary>
        /// 检查玩家是否在交互范围内
        /// </summary>
        public bool IsInRange(Vector3 playerPosition)
        {
            // Full 3D distance including Z, and the range is inclusive: exactly 2.0 away counts as
            // in range with the default.
            float distance = Vector3.Distance(transform.position, playerPosition);
            return distance <= _interactionRange;
        }
        
        /// <summary>
        /// 获取与玩家的距离
        /// </summary>
        public float GetDistanceToPlayer(Vector3 playerPosition)
        {
            return Vector3.Distance(transform.position, playerPosition);
        }
        
        /// <summary>
        /// 注册到交互管理器
        /// </summary>
        [System.Obsolete("请使用SetMultiLanguagePrompt、SetEnglishPrompt或SetChinesePrompt方法来设置多语言提示文本")]
        protected virtual void RegisterWithManager()
        {
            // Looks up the InteractionManager in the scene on every call; without one only a
            // warning is logged and the object stays unregistered.
            InteractionManager manager = FindObjectOfType<InteractionManager>();
            if (manager != null)
            {
                manager.RegisterInteractable(this);
            }
            else
            {
                Debug.LogWarning($"Interactable {name} 无法找到 InteractionManager");
            }
        }
        
        /// <summary>
        /// 清理资源
        /// </summary>
        protected virtual void OnDestroy()
        {
            // 从交互管理器注销
            InteractionManager manager = FindObjectOfType<InteractionManager>();
            // Mirrors the registration in Start; a missing manager is skipped without a warning.
            if (manager != null)
            {
                manager.UnregisterInteractable(this);
            }
            
            // 取消语言事件订阅
            UnsubscribeFromLanguageEvents();
            
            // 清理UI提示实例
            if (_uiPromptInstance != null)
            {
                Destroy(_uiPromptInstance);
            }
        }
        
        /// <summary>
        /// Runs before Start on first activation and again each time a deactivated object is
        /// activated, resubscribing and refreshing the prompt text for the current language.
        /// </summary>
        protected virtual void OnEnable()
        {
            // 当物体重新激活时，重新订阅语言事件（如果尚未订阅）
            if (!_isSubscribedToLanguageEvents)
            {
                SubscribeToLanguageEvents();
            }
            
            // 更新提示文本以反映当前语言
            UpdatePromptText();
        }
        
        /// <summary>
        /// Drops the language subscription while inactive; OnEnable restores it and refreshes the
        /// text.
        /// </summary>
        protected virtual void OnDisable()
        {
            // 当物体被禁用时，取消语言变更事件订阅
            UnsubscribeFromLanguageEvents();
        }
        
        /// <summary>
        /// 在编辑器中绘制辅助线
        /// </summary>
        protected virtual void OnDrawGizmosSelected()
        {
            if (_showRangeGizmo)
            {
                // 绘制交互范围
                Gizmos.color = new Color(0f, 1f, 1f, 0.3f); // 青色，半透明
                // The cyan wire sphere shows the inclusive IsInRange radius; the yellow sphere and
                // line show where the prompt is spawned relative to the object.
                Gizmos.DrawWireSphere(transform.position, _interactionRange);
                
                // 绘制UI提示位置
                Gizmos.color = Color.yellow;
                Gizmos.DrawSphere(transform.position + _uiOffset, 0.1f);
                
                // 绘制连接线
                Gizmos.DrawLine(transform.position, transform.position + _uiOffset);
            }
        }
    }
}
