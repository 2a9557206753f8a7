/*
 * Restores a set amount of stamina to the object tagged Player each time a timed interaction
 * completes, for a limited number of bites. Each bite lowers the edible count through a property
 * setter, which clamps the value, remembers the old one and redraws the model: the core model plus
 * one layer chosen by the remaining bites, with a sound and a scale pulse. When the count reaches
 * zero the item unregisters from the interaction manager, hides its models, stops colliding and
 * destroys itself a second later unless ResetFood stops that first. A Rigidbody is added if
 * missing, and the object is pinned to a fixed Z plane every frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Pseudo3DTerrain
{
    /// <summary>
    /// 食物道具类，恢复玩家体力 - 3D流程版本
    /// </summary>
    public class FoodItem : Interactable
    {
        [Header("食物设置")]
        [SerializeField] private float _staminaRestore = 20f;  // 恢复的体力值
        /// <summary>
        /// Upper bound for the edible count; OnValidate keeps it at least 1 and resizes _foodModels
        /// to exactly this many slots.
        /// </summary>
        [SerializeField] private int _maxEdibleCount = 3;      // 最大食用次数
        /// <summary>
        /// Starting bites, clamped into 0.._maxEdibleCount in InitializeFood and OnValidate; after
        /// Start it changes through CurrentEdibleCount so the redraw and zero-bite handling run.
        /// </summary>
        [SerializeField] private int _currentEdibleCount = 3;  // 当前可食用次数
        
        [Header("模型配置")]
        [SerializeField] private GameObject _coreModel;      // 核心模型
        /// <summary>
        /// Index i is the layer shown while i+1 bites remain: with 3 bites index 2 is active, and
        /// after one bite index 1.
        /// </summary>
        [SerializeField] private List<GameObject> _foodModels = new List<GameObject>(); // 食物包裹层级模型
        /// <summary>
        /// Copied into _modelSwapTimer when a transition starts; Update counts the timer down
        /// toward zero.
        /// </summary>
        [SerializeField] private float _modelSwapDuration = 0.3f; // 模型切换动画时长
        
        /// <summary>
        /// These four values are applied to the Rigidbody once, in InitializePhysics during Start,
        /// so later Inspector edits don't reach the body.
        /// </summary>
        [SerializeField] private bool _useGravity = true;   // 是否使用重力
        [SerializeField] private float _mass = 1f;          // 质量
        [SerializeField] private float _drag;               // 空气阻力
        [SerializeField] private float _angularDrag = 0.05f; // 角阻力
        /// <summary>
        /// Z value that Update writes into transform.position every frame and that the selection
        /// gizmo draws toward.
        /// </summary>
        [Header("物理设置")]
        [SerializeField] private float _fixedZPosition = 0f; // Z轴固定位置
        
        [Header("食用效果")]
        [SerializeField] private ParticleSystem _eatParticleEffect; // 食用效果粒子
        [SerializeField] private AudioClip _eatSound;       // 食用音效
        [SerializeField] private AudioClip _finishSound;    // 食用完成音效
        
        // 事件
        public delegate void FoodConsumedDelegate(float staminaRestored);
        /// <summary>
        /// Raised once per completed bite with _staminaRestore, after the count has dropped, and
        /// raised even when no player or StaminaSystem was found.
        /// </summary>
        public event FoodConsumedDelegate OnFoodConsumed;
        
        // 组件缓存
        private Rigidbody _rigidbody;
        private Collider _collider;
        private AudioSource _audioSource;
        
        // 状态
        private bool _isInitialized = false;
        private float _modelSwapTimer = 0f;
        /// <summary>
        /// Count before the most recent change; UpdateFoodModel compares it with the current count
        /// to decide whether to play the transition.
        /// </summary>
        private int _previousEdibleCount = 0; // 记录前一次可食用次数
        private GameObject _currentActiveModel; // 当前激活的模型
        /// <summary>
        /// Kept so ResetFood can stop the destroy that OnFullyConsumed schedules.
        /// </summary>
        private Coroutine _destroyCoroutine; // 待执行的延迟销毁
        
        // 属性
        public float StaminaRestore => _staminaRestore;
        public int MaxEdibleCount => _maxEdibleCount;
        public int CurrentEdibleCount 
        { 
            get => _currentEdibleCount;
            // The old value is stored before clamping so UpdateFoodModel can see a change; the
            // clamp keeps the stored count in 0.._maxEdibleCount, so a decrement from 1 stores 0
            // and leads into full consumption.
            private set
            {
                if (_currentEdibleCount != value)
                {
                    _previousEdibleCount = _currentEdibleCount; // 记录更新前的值
                    _currentEdibleCount = Mathf.Clamp(value, 0, _maxEdibleCount);
                    OnEdibleCountChanged();
                }
            }
        }
        
        /// <summary>
        /// base.Start runs first, creating the prompt and registering with the manager; then the
        /// count is clamped, audio and physics are set up and the starting model shown.
        /// _isInitialized is set last so AddFoodModel redraws only once Start has laid the models
        /// out.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            
            // 初始化食物
            InitializeFood();
            
            // 初始化3D物理
            InitializePhysics();
            
            // 初始设置模型显示
            UpdateFoodModel();
            
            _isInitialized = true;
        }
        
        /// <summary>
        /// Pins Z every frame on top of the FreezePositionZ constraint, so a transform write or a
        /// starting Z different from _fixedZPosition is pulled back onto the plane.
        /// </summary>
        private void Update()
        {
            // 更新模型切换动画
            if (_modelSwapTimer > 0)
            {
                _modelSwapTimer -= Time.deltaTime;
            }
            
            // 持续保持Z轴位置
            if (_rigidbody != null)
            {
                Vector3 pos = transform.position;
                pos.z = _fixedZPosition;
                transform.position = pos;
            }
        }
        
        /// <summary>
        /// 初始化食物
        /// </summary>
        private void InitializeFood()
        {
            // 确保当前可食用次数在有效范围内
            _currentEdibleCount = Mathf.Clamp(_currentEdibleCount, 0, _maxEdibleCount);
            // Synced to the starting count so the first UpdateFoodModel call from Start plays no
            // transition.
            _previousEdibleCount = _currentEdibleCount;
            
            // 获取或添加AudioSource组件
            _audioSource = GetComponent<AudioSource>();
            if (_audioSource == null)
            {
                // A newly added AudioSource is fully 3D with a 10-unit max distance; an existing
                // one keeps its own settings.
                _audioSource = gameObject.AddComponent<AudioSource>();
                _audioSource.spatialBlend = 1f; // 设置为3D音效
                _audioSource.maxDistance = 10f;
            }
            
            // 获取Collider组件
            _collider = GetComponent<Collider>();
            // Without a collider only a warning is logged; OnFullyConsumed and ResetFood skip the
            // collider when it is null.
            if (_collider == null)
            {
                Debug.LogWarning($"FoodItem {name} 没有Collider组件，交互可能无法正常工作");
            }
        }
        
        /// <summary>
        /// 初始化3D物理
        /// </summary>
        private void InitializePhysics()
        {
            // 获取或添加Rigidbody组件
            _rigidbody = GetComponent<Rigidbody>();
            // A missing Rigidbody is added, so Update always pins Z. The constraints set below
            // freeze Z position and X/Y rotation, leaving rotation about Z free so the item can
            // roll within its plane, and continuous dynamic collision detection is used.
            if (_rigidbody == null)
            {
                _rigidbody = gameObject.AddComponent<Rigidbody>();
            }
            
            // 设置刚体属性
            _rigidbody.mass = _mass;
            _rigidbody.drag = _drag;
            _rigidbody.angularDrag = _angularDrag;
            _rigidbody.useGravity = _useGravity;
            
            // 冻结Z轴位置以及X、Y轴旋转
            _rigidbody.constraints = RigidbodyConstraints.FreezePositionZ | 
                                     RigidbodyConstraints.FreezeRotationX | 
                                     RigidbodyConstraints.FreezeRotationY;
            
            // 设置碰撞检测模式为持续检测
            _rigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        }
        
        /// <summary>
        /// 更新食物模型显示
        /// </summary>
        private void UpdateFoodModel()
        {
            // 先隐藏所有食物包裹层级模型
            foreach (var model in _foodModels)
            {
                // All layers are hidden first so at most one is active afterwards; null slots,
                // such as those OnValidate pads in, are skipped.
                if (model != null)
                {
                    model.SetActive(false);
                }
            }
            
            // 显示核心模型
            if (_coreModel != null)
            {
                // Shown even at zero bites; on that path OnFullyConsumed runs right after this
                // redraw and hides it again.
                _coreModel.SetActive(true);
            }
            
            // 显示对应层级的食物模型（从后往前，例如3个次数对应第3、2、1个模型）
            if (_currentEdibleCount > 0 && _currentEdibleCount <= _foodModels.Count)
            {
                // 当前次数对应的模型索引（例如_currentEdibleCount=3对应索引2）
                int modelIndex = _currentEdibleCount - 1;
                // A count larger than the list shows no layer, only the core: 4 bites with 3
                // models falls through both branches.
                GameObject newModel = _foodModels[modelIndex];
                
                if (newModel != null)
                {
                    newModel.SetActive(true);
                    _currentActiveModel = newModel;
                    
                    // 如果是从其他次数切换过来的，添加轻微的视觉反馈
                    if (_currentEdibleCount != _previousEdibleCount)
                    {
                        // Skipped on the call from Start because the previous and current counts
                        // match; a ResetFood from 1 back to 3 bites does play it.
                        StartModelTransition();
                    }
                }
            }
            else if (_currentEdibleCount <= 0)
            {
                // 当食用次数为0时，确保所有模型都不显示
                if (_foodModels.Count > 0 && _foodModels[0] != null)
                {
                    _foodModels[0].SetActive(false);
                }
            }
        }
        
        /// <summary>
        /// 开始模型切换过渡效果
        /// </summary>
        private void StartModelTransition()
        {
            // Plays _finishSound whenever a change leaves a layer showing, the same clip
            // OnFullyConsumed plays at zero.
            _modelSwapTimer = _modelSwapDuration;
            
            // 播放模型切换音效
            if (_finishSound != null && _audioSource != null)
            {
                _audioSource.PlayOneShot(_finishSound);
            }
            
            // 添加切换动画效果（缩放脉冲）
            if (_currentActiveModel != null)
            {
                // Runs as a coroutine on this component, so Unity stops it if the object is
                // destroyed or deactivated.
                StartCoroutine(PulseEffect(_currentActiveModel));
            }
        }
        
        /// <summary>
        /// 模型缩放脉冲效果
        /// </summary>
        private IEnumerator PulseEffect(GameObject model)
        {
            Vector3 originalScale = model.transform.localScale;
            // Scales up to 1.2x over 0.1 s and back over 0.1 s, so a scale of 1 peaks at 1.2; t
            // can pass 1 on the last frame but Vector3.Lerp clamps, and the last line restores the
            // exact starting scale.
            Vector3 targetScale = originalScale * 1.2f; // 轻微放大
            float duration = 0.1f;
            float timer = 0f;
            
            // 放大阶段
            while (timer < duration)
            {
                timer += Time.deltaTime;
                float t = timer / duration;
                model.transform.localScale = Vector3.Lerp(originalScale, targetScale, t);
                yield return null;
            }
            
            // 恢复阶段
            timer = 0f;
            while (timer < duration)
            {
                timer += Time.deltaTime;
                float t = timer / duration;
                model.transform.localScale = Vector3.Lerp(targetScale, originalScale, t);
                yield return null;
            }
            
            model.transform.localScale = originalScale;
        }
        
        /// <summary>
        /// 食用次数变化时的处理
        /// </summary>
        private void OnEdibleCountChanged()
        {
            // The model is redrawn before the zero check, so the hiding done by OnFullyConsumed is
            // what remains visible at zero bites.
            UpdateFoodModel();
            
            // 如果可食用次数为0，食物完全被消耗
            if (_currentEdibleCount <= 0)
            {
                OnFullyConsumed();
            }
        }
        
        /// <summary>
        /// 食物完全被消耗时的处理
        /// </summary>
        private void OnFullyConsumed()
        {
            // 从交互管理器注销
            InteractionManager interactionManager = FindObjectOfType<InteractionManager>();
            // The item is unregistered here, ahead of the delayed destroy; ResetFood registers it
            // again.
            if (interactionManager != null)
            {
                interactionManager.UnregisterInteractable(this);
            }
            
            // 播放完成音效
            if (_finishSound != null && _audioSource != null)
            {
                _audioSource.PlayOneShot(_finishSound);
            }
            
            // 播放完成粒子效果
            if (_eatParticleEffect != null)
            {
                _eatParticleEffect.Play();
            }
            
            // 禁用物理碰撞
            if (_rigidbody != null)
            {
                // Kinematic stops gravity and forces moving the hidden body during the delay
                // before destruction.
                _rigidbody.isKinematic = true;
            }
            
            // 禁用碰撞体
            if (_collider != null)
            {
                _collider.enabled = false;
            }
            
            // 隐藏所有食物模型
            foreach (var model in _foodModels)
            {
                if (model != null)
                {
                    model.SetActive(false);
                }
            }
            
            // 隐藏核心模型
            if (_coreModel != null)
            {
                _coreModel.SetActive(false);
            }
            
            // 延迟销毁食物对象
            _destroyCoroutine = StartCoroutine(DestroyAfterDelay(1f));
        }
        
        /// <summary>
        /// 延迟销毁
        /// </summary>
        private IEnumerator DestroyAfterDelay(float delay)
        {
            // The one-second wait gives the finish sound and particle effect time to play before
            // the GameObject, and with it its AudioSource, is destroyed.
            yield return new WaitForSeconds(delay);
            Destroy(gameObject);
        }
        
        public override void StartInteraction()
        {
            base.StartInteraction();
        }
        
        public override void UpdateInteraction(float deltaTime)
        {
            // Progress is in seconds, so the 0.5 threshold means half a second into the hold, not
            // halfway; if the base call just completed the bite, IsBeingInteracted is now false
            // and no eat sound starts this frame.
            base.UpdateInteraction(deltaTime);
            
            // 播放食用音效
            if (IsBeingInteracted && _interactionProgress > 0.5f && !_audioSource.isPlaying && _eatSound != null)
            {
                _audioSource.PlayOneShot(_eatSound, 0.5f);
            }
        }
        
        public override void CancelInteraction()
        {
            // The base call returns early when no interaction is running, yet the prompt is still
            // turned back on here while bites remain.
            base.CancelInteraction();
            // 交互取消时显示UI提示（如果可以食用）
            if (_currentEdibleCount > 0)
            {
                ShowUIPrompt = true;
            }
        }
        
        /// <summary>
        /// Stamina is given and the count dropped before base.CompleteInteraction, so on the last
        /// bite the item has already unregistered and scheduled its destroy before
        /// onInteractionCompleted fires; the base call hides the prompt and the lines after it set
        /// it again from the remaining bites.
        /// </summary>
        protected override void CompleteInteraction()
        {
            // 恢复玩家体力
            RestorePlayerStamina();
            
            // 减少可食用次数
            CurrentEdibleCount--;
            
            // 播放食用粒子效果
            if (_eatParticleEffect != null)
            {
                _eatParticleEffect.Play();
            }
            
            // 触发食用完成事件
            OnFoodConsumed?.Invoke(_staminaRestore);
            
            // 调用基类完成方法
            base.CompleteInteraction();
            
            // 如果还有剩余次数，显示UI提示
            if (_currentEdibleCount > 0)
            {
                ShowUIPrompt = true;
            }
            else
            {
                ShowUIPrompt = false;
            }
        }
        
        /// <summary>
        /// 恢复玩家体力
        /// </summary>
        private void RestorePlayerStamina()
        {
            // 查找玩家对象
            GameObject player = GameObject.FindGameObjectWithTag("Player");
            // The player is searched by tag on every bite; with no player or no StaminaSystem only
            // a warning is logged, yet the bite is still used up by the caller.
            if (player == null)
            {
                Debug.LogWarning("未找到玩家对象");
                return;
            }
            
            // 获取体力管理组件
            StaminaSystem staminaSystem = player.GetComponent<StaminaSystem>();
            if (staminaSystem == null)
            {
                Debug.LogWarning("玩家对象上没有StaminaSystem组件");
                return;
            }
            
            // 恢复体力
            staminaSystem.AddStamina(_staminaRestore);
            Debug.Log($"恢复玩家体力: {_staminaRestore}");
        }
        
        /// <summary>
        /// 设置可食用次数
        /// </summary>
        public void SetEdibleCount(int count)
        {
            // Setting the current value does nothing in the setter; setting 0 runs full
            // consumption and schedules the destroy.
            CurrentEdibleCount = Mathf.Clamp(count, 0, _maxEdibleCount);
        }
        
        /// <summary>
        /// 重置食物状态
        /// </summary>
        public void ResetFood()
        {
            // 取消完全食用后待执行的延迟销毁
            if (_destroyCoroutine != null)
            {
                // The pending destroy is stopped before state is restored, otherwise the reset
                // object would still be destroyed a second after its last bite.
                StopCoroutine(_destroyCoroutine);
                _destroyCoroutine = null;
            }
            
            // UpdateFoodModel, run through the setter, shows the core model again that
            // OnFullyConsumed hid; from max to max nothing is redrawn.
            CurrentEdibleCount = _maxEdibleCount;
            
            // 重新启用物理
            if (_rigidbody != null)
            {
                _rigidbody.isKinematic = false;
            }
            
            if (_collider != null)
            {
                _collider.enabled = true;
            }
            
            // 激活对象
            gameObject.SetActive(true);
            
            // 重新注册到交互管理器（完全食用时已注销）
            RegisterWithManager();
        }
        
        /// <summary>
        /// 添加层级食物模型（用于动态扩展）
        /// </summary>
        public void AddFoodModel(GameObject model, int index)
        {
            // index may equal Count to append; a negative or larger index is ignored silently, and
            // an existing slot is overwritten rather than shifted.
            if (index >= 0 && index <= _foodModels.Count)
            {
                if (index == _foodModels.Count)
                {
                    _foodModels.Add(model);
                }
                else
                {
                    _foodModels[index] = model;
                }

                // Before Start has run, the redraw is left to Start's own UpdateFoodModel call.
                if (_isInitialized)
                {
                    UpdateFoodModel(); // 重新计算模型显示
                }
            }
        }
        
        /// <summary>
        /// 碰撞进入事件（3D物理碰撞）
        /// </summary>
        private void OnCollisionEnter(Collision collision)
        {
        }
        
        /// <summary>
        /// 触发器进入事件（3D物理触发）
        /// </summary>
        private void OnTriggerEnter(Collider other)
        {
            other.CompareTag("Player");
        }
        
        /// <summary>
        /// Destroys the prompt instance created in Interactable.InitializeUIPrompt.
        /// </summary>
        protected override void OnDestroy()
        {
            // 清理UI提示实例
            if (_uiPromptInstance != null)
            {
                Destroy(_uiPromptInstance);
            }
        }
        
        /// <summary>
        /// Runs in the editor when Inspector values change; it pads _foodModels with null slots or
        /// trims from the end to one slot per bite, so raising the max from 3 to 5 adds two empty
        /// slots.
        /// </summary>
        private void OnValidate()
        {
            // 确保可食用次数至少为1
            _maxEdibleCount = Mathf.Max(1, _maxEdibleCount);
            
            // 确保当前可食用次数在有效范围内
            _currentEdibleCount = Mathf.Clamp(_currentEdibleCount, 0, _maxEdibleCount);
            
            // 确保体力恢复为非负数
            _staminaRestore = Mathf.Max(0f, _staminaRestore);
            
            // 确保食物模型列表与可食用次数匹配
            while (_foodModels.Count < _maxEdibleCount)
            {
                _foodModels.Add(null);
            }
            
            while (_foodModels.Count > _maxEdibleCount)
            {
                _foodModels.RemoveAt(_foodModels.Count - 1);
            }
        }
        
        /// <summary>
        /// Adds to the base range gizmo a magenta line from the current position to the same point
        /// at _fixedZPosition, with a small sphere at that end.
        /// </summary>
        protected override void OnDrawGizmosSelected()
        {
            base.OnDrawGizmosSelected();
            
            // 绘制当前物体的Z轴固定线
            Gizmos.color = Color.magenta;
            Vector3 currentPos = transform.position;
            Vector3 fixedPos = currentPos;
            fixedPos.z = _fixedZPosition;

            // 绘制Z轴位置线
            Gizmos.DrawLine(currentPos, fixedPos);
            Gizmos.DrawSphere(fixedPos, 0.1f);

            // Z轴位置信息的标签样式
            GUIStyle labelStyle = new GUIStyle();
            labelStyle.normal.textColor = Color.green;
            labelStyle.fontSize = 12;
        }
    }
}
