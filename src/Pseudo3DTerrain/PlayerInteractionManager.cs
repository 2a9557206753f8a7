/*
 * Lets the player start and stop interactions with Interactable objects. A timer refreshes the
 * candidate list, the nearest in-range target and the prompts. Pressing the interaction key starts
 * the nearest target, releasing it cancels a running interaction, and each frame advances whatever
 * is running. Candidates come from a scene scan in Start plus RegisterInteractable, and destroyed
 * or inactive ones are pruned on each refresh. Only the key and the range test gate an
 * interaction; no player state is consulted and no progress display is driven.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Pseudo3DTerrain
{
    /// <summary>
    /// 玩家交互管理器 - 处理玩家与交互物体的交互逻辑
    /// </summary>
    public class PlayerInteractionManager : MonoBehaviour
    {
        [SerializeField] private KeyCode _interactionKey = KeyCode.E;
        [Header("Interaction Settings")]
        [SerializeField] private LayerMask _interactableLayer = -1; // 可交互物体的层
        /// <summary>
        /// At 0.1 seconds and 60 frames per second, the refresh runs about every 6 frames.
        /// </summary>
        [SerializeField] private float _checkInterval = 0.1f; // 检查间隔
        
        [Header("Player Settings")]
        [SerializeField] private Transform _playerTransform;
        
        [Header("UI Settings")]
        [SerializeField] private bool _showNearestOnly = true; // 只显示最近的交互物体
        
        /// <summary>
        /// Kept free of duplicates: the Start scan clears the list and adds each found object once,
        /// and RegisterInteractable checks Contains.
        /// </summary>
        private List<Interactable> _availableInteractables = new List<Interactable>();
        private Interactable _currentInteractable;
        private Interactable _nearestInteractable;
        private float _checkTimer;
        
        /// <summary>
        /// Falls back to this object's transform before the scan, since every range test below
        /// relies on it.
        /// </summary>
        private void Start()
        {
            if (_playerTransform == null)
            {
                _playerTransform = transform;
            }
            
            // 查找场景中所有可交互物体
            FindAllInteractables();
        }
        
        /// <summary>
        /// The refresh runs before input, so a press in a refresh frame already uses the new
        /// nearest target; the running interaction is advanced after input, so a release stops it
        /// before it would be updated.
        /// </summary>
        private void Update()
        {
            // 定期检查可用交互物体
            _checkTimer += Time.deltaTime;
            if (_checkTimer >= _checkInterval)
            {
                _checkTimer = 0f;
                UpdateAvailableInteractables();
                UpdateNearestInteractable();
                UpdateUIPrompts();
            }
            
            // 处理交互输入
            HandleInteractionInput();
            
            // 更新当前交互物体
            if (_currentInteractable != null && _currentInteractable.IsBeingInteracted)
            {
                _currentInteractable.UpdateInteraction(Time.deltaTime);
            }
        }
        
        /// <summary>
        /// 查找场景中所有可交互物体
        /// </summary>
        private void FindAllInteractables()
        {
            _availableInteractables.Clear();
            Interactable[] allInteractables = FindObjectsOfType<Interactable>();
            
            foreach (var interactable in allInteractables)
            {
                if (interactable.IsActive)
                {
                    _availableInteractables.Add(interactable);
                }
            }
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
            // Pruning runs just before this, so every entry here is non-null and active.
            if (_availableInteractables.Count == 0)
            {
                _nearestInteractable = null;
                return;
            }
            
            // 筛选出范围内的交互物体
            var inRangeInteractables = _availableInteractables
                .Where(i => i.IsInRange(_playerTransform.position))
                .ToList();
            
            // With at least one candidate in range, FirstOrDefault cannot return null; ties in
            // distance keep list order because OrderBy is stable.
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
            // No check for a running interaction is made here, so the prompt rules are the same
            // during an interaction.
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
                    // True only for the selected target; for example, candidates in range at 0.8
                    // and 1.6 units get true and false.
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
            // 按键按下时开始交互
            if (Input.GetKeyDown(_interactionKey))
            {
                TryStartInteraction();
            }
            
            // 按键松开时取消交互
            if (Input.GetKeyUp(_interactionKey))
            {
                // Release cancels any running interaction whatever its kind, and clearing the
                // reference leaves the next press free to start a new one.
                if (_currentInteractable != null && _currentInteractable.IsBeingInteracted)
                {
                    _currentInteractable.CancelInteraction();
                    _currentInteractable = null;
                }
            }
        }
        
        /// <summary>
        /// 尝试开始交互
        /// </summary>
        private void TryStartInteraction()
        {
            // Range is tested again because the nearest target can be up to one check interval
            // old.
            if (_nearestInteractable == null || !_nearestInteractable.IsInRange(_playerTransform.position))
            {
                return;
            }
            
            // 如果当前已经有交互物体在进行交互，取消它
            if (_currentInteractable != null && _currentInteractable.IsBeingInteracted)
            {
                _currentInteractable.CancelInteraction();
            }
            
            // 开始新的交互
            _currentInteractable = _nearestInteractable;
            // Nothing but range gates the start; no player state is checked.
            _currentInteractable.StartInteraction();
        }
        
        /// <summary>
        /// 注册新的可交互物体
        /// </summary>
        public void RegisterInteractable(Interactable interactable)
        {
            // IsActive is not checked here, so an inactive object added this way is dropped at the
            // next refresh.
            if (!_availableInteractables.Contains(interactable))
            {
                _availableInteractables.Add(interactable);
            }
        }
        
        /// <summary>
        /// 注销一个可交互物体
        /// </summary>
        public void UnregisterInteractable(Interactable interactable)
        {
            _availableInteractables.Remove(interactable);
            
            // 如果是当前最近的交互物体，重新查找
            if (_nearestInteractable == interactable)
            {
                // Cleared so a key press before the next refresh cannot start the removed object.
                _nearestInteractable = null;
            }
            
            // 如果是当前正在交互的物体，清除引用
            if (_currentInteractable == interactable)
            {
                // Only the reference is dropped; CancelInteraction is not called on the removed
                // object, and Update no longer advances it.
                _currentInteractable = null;
            }
        }
        
        /// <summary>
        /// 在编辑器中绘制调试信息
        /// </summary>
        private void OnDrawGizmos()
        {
            // Draws a line from the player to the target chosen at the last refresh, so it appears
            // only once that target is set at runtime.
            if (_playerTransform != null && _nearestInteractable != null)
            {
                // 绘制到最近交互物体的连线
                Gizmos.color = Color.green;
                Gizmos.DrawLine(_playerTransform.position, _nearestInteractable.transform.position);
            }
        }
    }
}
