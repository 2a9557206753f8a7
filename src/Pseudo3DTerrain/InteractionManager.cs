/*
 * Drives player interaction with Interactable objects in the scene. It keeps a list of candidates
 * and, on a timer, finds the nearest one in range. A key press starts an interaction, which is
 * advanced every frame. It ends when the key is released, the interaction finishes, or the player
 * controller reports a blocking state. Start collects the scene's Interactables once; later ones
 * join through RegisterInteractable, and inactive or destroyed ones are pruned on each check.
 * _currentInteractable is the shared state that input handling, the per-frame update, the progress
 * UI and cancellation all read, and CancelCurrentInteraction is the one place that sets it back to
 * null.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Pseudo3DTerrain
{
    /// <summary>
    /// 交互管理器 - 处理玩家与交互物体的交互逻辑
    /// </summary>
    public class InteractionManager : MonoBehaviour
    {
        [Header("交互设置")]
        [SerializeField] private KeyCode _interactionKey = KeyCode.E;
        /// <summary>
        /// Seconds between refreshes of the candidate list, the nearest target and the prompts; at
        /// 60 frames per second, 0.2 means roughly every 12 to 13 frames, so the chosen target can
        /// trail the player's position by that much.
        /// </summary>
        [SerializeField] private float _interactionCheckInterval = 0.2f; // 降低检查频率
        /// <summary>
        /// When false, every candidate in range shows its prompt, not just the nearest one.
        /// </summary>
        [SerializeField] private bool _showNearestOnly = true; // 只显示最近的交互物体
        [SerializeField] private LayerMask _interactableLayer = -1; // 可交互物体的层
        
        [Header("玩家引用")]
        [SerializeField] private CharacterController2D5D _playerController;
        /// <summary>
        /// Position used for every range and distance test; defaults to this object's own transform
        /// in Awake.
        /// </summary>
        [SerializeField] private Transform _playerTransform;
        
        [Header("进度UI引用")]
        [SerializeField] private DigProgressUI _digProgressUI; // 引用现有的进度UI
        
        /// <summary>
        /// Candidates for interaction, kept free of duplicates by the Contains checks in
        /// FindAllInteractables and RegisterInteractable; entries can go inactive or be destroyed
        /// until the next periodic prune removes them.
        /// </summary>
        private List<Interactable> _availableInteractables = new List<Interactable>();
        /// <summary>
        /// The interactable that was started and not yet cancelled; null when idle.
        /// </summary>
        private Interactable _currentInteractable;
        /// <summary>
        /// Result of the last periodic check; null when nothing is in range or right after the
        /// nearest object was unregistered.
        /// </summary>
        private Interactable _nearestInteractable;
        /// <summary>
        /// Accumulates frame time and is reset to zero, not reduced by the interval, so any
        /// overshoot past the interval is dropped.
        /// </summary>
        private float _interactionCheckTimer;
        
        /// <summary>
        /// 管理器是否正在管理交互物体（检查当前交互物体状态）
        /// </summary>
        public bool IsAnyObjectBeingInteracted => 
            _currentInteractable != null && _currentInteractable.IsBeingInteracted;
        
        private void Awake()
        {
            // 自动获取组件引用
            if (_playerController == null)
            {
                _playerController = GetComponent<CharacterController2D5D>();
            }
            
            if (_playerTransform == null)
            {
                _playerTransform = transform;
            }
        }
        
        /// <summary>
        /// Awake has already run on this object, so _playerTransform is set before the scene scan
        /// and the UI lookup.
        /// </summary>
        private void Start()
        {
            // 查找场景中所有可交互物体
            FindAllInteractables();
            
            // 如果没有指定进度UI，尝试自动查找
            if (_digProgressUI == null)
            {
                // Takes whichever DigProgressUI Unity finds first; with none, every progress UI
                // call below is skipped by its null check.
                _digProgressUI = FindObjectOfType<DigProgressUI>();
                
                // 如果仍然没有找到，给出警告
                if (_digProgressUI == null)
                {
                    Debug.LogWarning("InteractionManager: 未找到DigProgressUI，交互进度将不会显示");
                }
            }
        }
        
        /// <summary>
        /// Input is read first, so a key release cancels the interaction before it would be
        /// advanced this frame; the periodic check runs last, so prompts are hidden on the first
        /// check after an interaction starts.
        /// </summary>
        private void Update()
        {
            // 处理交互输入
            HandleInteractionInput();
            
            // 更新当前交互物体
            if (_currentInteractable != null && _currentInteractable.IsBeingInteracted)
            {
                _currentInteractable.UpdateInteraction(Time.deltaTime);
                // Progress is pushed to the UI before the end check below, so the final value is
                // shown on the frame the interaction ends, just before the UI is hidden.
                UpdateInteractionProgressUI();
                
                // Checked every frame while an interaction runs. A completed interaction, moving,
                // running, leaving the ground or running out of stamina ends it at once, without
                // waiting for the check interval.
                if (!IsAnyObjectBeingInteracted || !CanContinueInteraction())
                {
                    CancelCurrentInteraction();
                }
            }
            
            // 定期检查可用交互物体
            _interactionCheckTimer += Time.deltaTime;
            if (_interactionCheckTimer >= _interactionCheckInterval)
            {
                _interactionCheckTimer = 0f;
                UpdateAvailableInteractables();
                UpdateNearestInteractable();
                UpdateUIPrompts();
            }
        }
        
        /// <summary>
        /// 查找场景中的所有可交互物体
        /// </summary>
        private void FindAllInteractables()
        {
            _availableInteractables.Clear();
            // FindObjectsOfType returns only objects on active GameObjects, and those whose
            // IsActive is false are skipped too, so anything that becomes available later has to
            // call RegisterInteractable.
            Interactable[] allInteractables = FindObjectsOfType<Interactable>();
            
            foreach (var interactable in allInteractables)
            {
                if (interactable.IsActive && !_availableInteractables.Contains(interactable))
                {
                    _availableInteractables.Add(interactable);
                }
            }
            
            Debug.Log($"交互管理器: 找到 {_availableInteractables.Count} 个可交互物体");
        }
        
        /// <summary>
        /// 更新可用的交互物体列表
        /// </summary>
        private void UpdateAvailableInteractables()
        {
            // 移除无效的交互物体
            _availableInteractables.RemoveAll(item => item == null || !item.IsActive);
            
            // 新的交互物体通过RegisterInteractable注册到管理器
        }
        
        /// <summary>
        /// 更新最近的可交互物体
        /// </summary>
        private void UpdateNearestInteractable()
        {
            // Pruning has just run, so every entry from here on is non-null and active.
            if (_availableInteractables.Count == 0)
            {
                _nearestInteractable = null;
                return;
            }
            
            // 筛选出范围内的交互物体
            var inRangeInteractables = _availableInteractables
                .Where(i => i.IsInRange(_playerTransform.position))
                .ToList();
            
            // With nothing in range the target is cleared and a key press does nothing. Otherwise
            // the filtered list is non-empty, so FirstOrDefault below cannot return null; OrderBy
            // is stable, so equal distances keep list order and the earlier entry wins.
            if (inRangeInteractables.Count == 0)
            {
                _nearestInteractable = null;
                return;
            }
            
            // 找到最近的那个
            _nearestInteractable = inRangeInteractables
                .OrderBy(i => i.GetDistanceToPlayer(_playerTransform.position))
                .FirstOrDefault();
        }
        
        /// <summary>
        /// 更新UI提示状态
        /// </summary>
        private void UpdateUIPrompts()
        {
            // 如果正在进行交互，隐藏所有UI
            if (IsAnyObjectBeingInteracted)
            {
                // While an interaction runs, every candidate's prompt is turned off, including the
                // one in use.
                foreach (var interactable in _availableInteractables)
                {
                    interactable.ShowUIPrompt = false;
                }
                return;
            }
            
            if (!_showNearestOnly)
            {
                // 如果不只显示最近的，则显示所有在范围内的
                foreach (var interactable in _availableInteractables)
                {
                    interactable.ShowUIPrompt = interactable.IsInRange(_playerTransform.position);
                }
            }
            else
            {
                // 只显示最近的可交互物体的UI
                foreach (var interactable in _availableInteractables)
                {
                    // True only for the object picked by UpdateNearestInteractable; for example,
                    // two candidates in range at distances 1.0 and 2.5 get true and false.
                    bool shouldShowPrompt = interactable == _nearestInteractable & 
                                          interactable.IsInRange(_playerTransform.position);
                    interactable.ShowUIPrompt = shouldShowPrompt;
                }
            }
        }
        
        /// <summary>
        /// 处理交互输入
        /// </summary>
        private void HandleInteractionInput()
        {
            // 如果已经在交互中，处理持续交互或取消
            if (_currentInteractable != null && _currentInteractable.IsBeingInteracted)
            {
                // 如果是持续交互，检查按键是否仍被按住
                if (_currentInteractable.RequiresContinuousHold && !Input.GetKey(_interactionKey))
                {
                    // 按键松开，取消交互
                    CancelCurrentInteraction();
                }
                // Returning here means no new interaction can start while one runs; a hold-type
                // interaction otherwise ends through completion or the continue checks in Update.
                return;
            }
            
            // 按键按下时开始交互
            if (Input.GetKeyDown(_interactionKey))
            {
                // The target is whatever the last periodic check chose, not the result of a fresh
                // search.
                TryStartInteraction();
            }
            
            // 非持续交互的物体，按键松开时取消交互
            if (Input.GetKeyUp(_interactionKey) && _currentInteractable != null && !_currentInteractable.RequiresContinuousHold && _currentInteractable.IsBeingInteracted)
            {
                CancelCurrentInteraction();
            }
        }
        
        /// <summary>
        /// 检查是否可以继续交互
        /// </summary>
        private bool CanContinueInteraction()
        {
            // Without a controller nothing blocks the interaction, so it runs until release,
            // completion or unregistration.
            if (_playerController == null) return true;
            
            // 检查关键条件：
            // 1. 玩家不能移动
            // 2. 玩家不能奔跑中
            // 3. 玩家必须在地面上
            // 4. 玩家体力不能耗尽
            
            bool canContinue = true;
            
            // 检查移动状态
            if (_playerController.IsMoving())
            {
                canContinue = false;
            }
            
            // 检查奔跑状态
            if (_playerController.IsRunning())
            {
                canContinue = false;
            }
            
            // 检查是否在地面上
            if (!_playerController.IsGrounded())
            {
                canContinue = false;
            }
            
            // 检查是否体力耗尽
            if (_playerController.IsStaminaExhausted())
            {
                canContinue = false;
            }
            
            // False if any one of the four conditions fails; for example, standing still on the
            // ground with stamina left but running still gives false.
            return canContinue;
        }
        
        /// <summary>
        /// 尝试开始交互
        /// </summary>
        private void TryStartInteraction()
        {
            // Range is tested again because the target can be up to one check interval old, and
            // the player may have walked out of range since.
            if (_nearestInteractable == null || !_nearestInteractable.IsInRange(_playerTransform.position))
            {
                return;
            }
            
            // 检查开始交互的条件
            if (!CanStartInteraction())
            {
                Debug.Log("交互条件不满足：需要在地面、不能奔跑、体力不能耗尽");
                return;
            }
            
            // 如果当前已经有交互物体在进行交互，取消它
            if (_currentInteractable != null && _currentInteractable.IsBeingInteracted)
            {
                CancelCurrentInteraction();
            }
            
            // 开始新的交互
            _currentInteractable = _nearestInteractable;
            // The interactable is started before the controller is notified, and the progress UI
            // is shown last, so ShowInteractionProgressUI sees the new _currentInteractable.
            _currentInteractable.StartInteraction();
            
            // 如果玩家有控制器，通知交互开始
            if (_playerController != null)
            {
                _playerController.StartInteraction();
            }
            
            // 显示进度UI
            ShowInteractionProgressUI();
            
            Debug.Log("开始交互: " + _currentInteractable.name);
        }
        
        /// <summary>
        /// 检查是否可以开始交互
        /// </summary>
        private bool CanStartInteraction()
        {
            // Moving and being airborne do not block a start, but CanContinueInteraction does
            // check them, so Update cancels such a start on the same frame it began.
            if (_playerController == null) return true;
            
            // 检查关键条件：
            // 1. 玩家不能在奔跑中
            // 2. 玩家体力不能耗尽
            // 3. 玩家不能已经在挖掘中
            
            bool canStart = true;
            
            // 检查奔跑状态
            if (_playerController.IsRunning())
            {
                canStart = false;
            }
            
            // 检查是否体力耗尽
            if (_playerController.IsStaminaExhausted())
            {
                canStart = false;
            }
            
            // 检查是否已经在挖掘中
            if (_playerController.IsDigging())
            {
                canStart = false;
            }
            
            return canStart;
        }
        
        /// <summary>
        /// 取消当前交互
        /// </summary>
        private void CancelCurrentInteraction()
        {
            // The interactable is cancelled only if it is still running, so a finished one is not
            // cancelled a second time; the controller is told to stop either way.
            if (_currentInteractable != null && _currentInteractable.IsBeingInteracted)
            {
                _currentInteractable.CancelInteraction();
            }
            
            // 如果玩家有控制器，通知交互结束
            if (_playerController != null)
            {
                _playerController.StopInteraction();
            }
            
            // Clearing this lets HandleInteractionInput accept a new press again.
            _currentInteractable = null;
            
            // 隐藏进度UI
            HideInteractionProgressUI();
        }
        
        /// <summary>
        /// 显示交互进度UI
        /// </summary>
        private void ShowInteractionProgressUI()
        {
            if (_digProgressUI != null && _currentInteractable != null)
            {
                // 计算UI显示位置（交互物体上方）
                Vector3 uiPosition = _currentInteractable.transform.position + Vector3.up * 1.5f;
                // The bar sits 1.5 units above the object's pivot; an object at (3, 0, 2) gets the
                // bar at (3, 1.5, 2).
                _digProgressUI.ShowProgress(uiPosition);
            }
        }
        
        /// <summary>
        /// 更新交互进度UI
        /// </summary>
        private void UpdateInteractionProgressUI()
        {
            if (_digProgressUI != null && _currentInteractable != null)
            {
                // 获取交互进度
                float progress = _currentInteractable.InteractionProgressPercentage;
                // The percentage is passed through unchanged, so its range is whatever
                // InteractionProgressPercentage reports.
                _digProgressUI.UpdateProgress(progress);
                
                // 更新位置（如果交互物体移动了）
                Vector3 uiPosition = _currentInteractable.transform.position + Vector3.up * 1.5f;
                // Repositioned every frame so the bar follows an interactable that moves during
                // the interaction.
                _digProgressUI.SetTargetPosition(uiPosition);
            }
        }
        
        /// <summary>
        /// 隐藏交互进度UI
        /// </summary>
        private void HideInteractionProgressUI()
        {
            if (_digProgressUI != null)
            {
                _digProgressUI.HideProgress();
            }
        }
        
        /// <summary>
        /// 注册新的可交互物体
        /// </summary>
        public void RegisterInteractable(Interactable interactable)
        {
            // IsActive is not checked here, so an inactive object added this way is dropped again
            // at the next periodic prune.
            if (!_availableInteractables.Contains(interactable))
            {
                _availableInteractables.Add(interactable);
                Debug.Log("注册交互物体: " + interactable.name);
            }
        }
        
        /// <summary>
        /// 注销一个可交互物体
        /// </summary>
        public void UnregisterInteractable(Interactable interactable)
        {
            // Remove does nothing for an object that is not in the list.
            _availableInteractables.Remove(interactable);
            
            // 如果是当前最近的交互物体，重新查找
            if (_nearestInteractable == interactable)
            {
                // Cleared at once so a key press before the next check cannot start the removed
                // object; the next check picks a new nearest target.
                _nearestInteractable = null;
            }
            
            // 如果是当前正在交互的物体，取消交互
            if (_currentInteractable == interactable)
            {
                // Going through CancelCurrentInteraction also notifies the controller and hides
                // the progress UI.
                CancelCurrentInteraction();
            }
        }
        
        /// <summary>
        /// 获取当前正在进行交互的物体
        /// </summary>
        public Interactable GetCurrentInteractable()
        {
            return _currentInteractable;
        }
        
        /// <summary>
        /// 获取最近的可交互物体
        /// </summary>
        public Interactable GetNearestInteractable()
        {
            return _nearestInteractable;
        }
        
        /// <summary>
        /// 检查是否正在执行交互
        /// </summary>
        public bool IsPerformingInteraction()
        {
            // Returns the same value as IsAnyObjectBeingInteracted.
            return IsAnyObjectBeingInteracted;
        }
        
        /// <summary>
        /// 在编辑器中绘制调试信息
        /// </summary>
        private void OnDrawGizmos()
        {
            // In practice this draws only in play mode, because _nearestInteractable is set only
            // by the runtime checks; the line and sphere mark the target chosen at the last check.
            if (_playerTransform != null && _nearestInteractable != null)
            {
                // 绘制到最近交互物体的连线
                Gizmos.color = Color.green;
                Gizmos.DrawLine(_playerTransform.position, _nearestInteractable.transform.position);
                
                // 绘制交互物体的位置标记
                Gizmos.color = Color.yellow;
                Gizmos.DrawWireSphere(_nearestInteractable.transform.position, 0.3f);
            }
        }
    }
}
