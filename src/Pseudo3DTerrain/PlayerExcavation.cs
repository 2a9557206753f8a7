/*
 * Turns held left-mouse input into timed terrain excavation at a point within reach of the player,
 * and forwards an undo key to the terrain. Each frame Update first reads input, which can start or
 * cancel a dig, and then advances the timer for any dig in progress. The cursor is projected onto
 * the z = 0 plane and clamped to _maxDigDistance from the player. Holding the button on that point
 * for _excavationDuration seconds calls ExcavateAt and then retargets the cursor's current point.
 * A dig stops when stamina is exhausted, the character runs or leaves the ground, the cursor
 * leaves the plane, or the button is released. Each stop goes through CancelDigging, which ends
 * the animation and hides the progress bar.
 */
using UnityEngine;

namespace Pseudo3DTerrain
{
    /// <summary>
    /// 玩家挖掘系统
    /// 处理玩家挖掘输入，支持撤销功能
    /// </summary>
    public class PlayerExcavation : MonoBehaviour
    {
        [Header("Excavation Settings")]
        [SerializeField] private float _excavationRadius = 1.0f;
        /// <summary>
        /// Passed unchanged to the terrain's ExcavateAt together with the current radius, once for
        /// each completed dig cycle.
        /// </summary>
        [SerializeField] private float _excavationStrength = 0.3f;
        /// <summary>
        /// The seconds the cursor must stay on one target before a single excavation happens, and
        /// the divisor that turns the timer into a progress value.
        /// </summary>
        [SerializeField] private float _excavationDuration = 1.5f; // 挖掘持续时间（秒）
        /// <summary>
        /// Radius around the player that both the dig target and the cursor position are clamped
        /// to.
        /// </summary>
        [SerializeField] private float _maxDigDistance = 1.0f; // 最大挖掘距离（1格）
        /// <summary>
        /// A cursor farther than this from the current target counts as having left it, which
        /// resets the timer.
        /// </summary>
        [SerializeField] private float _targetSwitchDistance = 1f; // 目标切换距离（1格）
        
        [Header("Input Settings")]
        [SerializeField] private KeyCode _undoKey = KeyCode.Z;
        
        [Header("References")]
        [SerializeField] private Terrain2D5D _terrain;
        [SerializeField] private Transform _playerTransform;
        [SerializeField] private Transform _excavationPoint; // 挖掘点
        [SerializeField] private Camera _mainCamera;
        [SerializeField] private DigProgressUI _digProgressUI;
        [SerializeField] private CharacterController2D5D _characterController; // 体力检查
        
        /// <summary>
        /// True from a successful StartDigging until CancelDigging; UpdateDiggingState does nothing
        /// while it is false.
        /// </summary>
        private bool _isDigging = false;
        private float _digTimer = 0f;
        private Vector2 _currentDigTarget;
        /// <summary>
        /// While false, the timer is held at zero, but the dig and its animation stay active.
        /// </summary>
        private bool _isMouseOverTarget = false; // 鼠标是否悬停在目标上
        private bool _wasDiggingLastFrame = false; // 上一帧是否正在挖掘
        private StaminaSystem _staminaSystem;
        
        private void Start()
        {
            // 尝试获取体力系统
            if (_characterController != null)
            {
                // The stamina system is looked up on the character controller's object. If none is
                // found, IsStaminaExhausted falls back to asking the controller.
                _staminaSystem = _characterController.GetComponent<StaminaSystem>();
                if (_staminaSystem != null)
                {
                    // This subscription is removed in OnDestroy, so the callback cannot fire on a
                    // destroyed component.
                    _staminaSystem.OnStaminaDepleted += OnStaminaDepleted;
                }
            }
        }
        
        private void Update()
        {
            // Input goes first, so a button release or a blocking condition cancels the dig before
            // the timer for this frame advances.
            HandleInput();
            UpdateDiggingState();
        }
        
        /// <summary>
        /// 处理输入
        /// 支持鼠标按住持续挖掘，精力耗尽时不能挖掘
        /// </summary>
        private void HandleInput()
        {
            // 检查体力是否耗尽
            if (IsStaminaExhausted())
            {
                // 体力耗尽时取消挖掘
                if (_isDigging)
                {
                    // The message is only logged when a dig is actually interrupted, not on every
                    // frame spent at zero stamina.
                    CancelDigging();
                    ShowStaminaExhaustedMessage();
                }
                return;
            }
            
            // 检查是否应该停止挖掘（跑动或不在地面上）
            if (_characterController != null)
            {
                // The early return also blocks starting a dig, undo and radius scrolling while the
                // character runs or is in the air.
                if (_characterController.IsRunning() || !_characterController.IsGrounded())
                {
                    if (_isDigging)
                    {
                        CancelDigging();
                    }
                    return;
                }
            }
            
            // 鼠标左键按下：开始挖掘
            if (Input.GetMouseButtonDown(0))
            {
                // Only a new press starts a dig; holding the button after a cancel does not
                // restart one until the button is pressed again.
                StartDigging();
            }
            // 鼠标左键释放：取消挖掘
            else if (Input.GetMouseButtonUp(0))
            {
                CancelDigging();
            }
            
            // 撤销挖掘
            if (Input.GetKeyDown(_undoKey))
            {
                _terrain.UndoExcavation();
            }
            
            // 调整挖掘半径（可选功能）
            if (Input.mouseScrollDelta.y != 0)
            {
                // Each scroll notch changes the radius by 0.2 within 0.1 to 5, for example 1.0
                // plus one notch up gives 1.2. The new radius applies to the next ExcavateAt call.
                _excavationRadius = Mathf.Clamp(_excavationRadius + Input.mouseScrollDelta.y * 0.2f, 0.1f, 5f);
            }
        }
        
        /// <summary>
        /// 开始挖掘
        /// </summary>
        private void StartDigging()
        {
            // These checks ensure _playerTransform and the controller are set before
            // GetDigTargetPosition and UpdateDiggingState use them without checking.
            if (_terrain == null || _playerTransform == null || _characterController == null)
            {
                return;
            }
            
            // 检查体力是否耗尽
            if (IsStaminaExhausted())
            {
                return;
            }
            
            // 检查是否正在跑动（跑动时不能挖掘）
            if (_characterController.IsRunning())
            {
                return;
            }
            
            // 检查角色是否在地面上
            if (!_characterController.IsGrounded())
            {
                return;
            }
            
            // 计算要挖掘的位置（限制在最大距离内）
            Vector2? targetPos = GetDigTargetPosition();
            
            // Null here means the cursor ray did not reach the z = 0 plane, so no dig starts and
            // no animation plays.
            if (targetPos.HasValue)
            {
                _currentDigTarget = targetPos.Value;
                _isDigging = true;
                _digTimer = 0f;
                // The target is the cursor's own clamped point, so the dig starts counting from
                // the first update.
                _isMouseOverTarget = true; // 开始挖掘时，鼠标默认在目标上
                
                // 开始挖掘动画
                _characterController.StartDigging();
                
                // 显示挖掘进度条
                if (_digProgressUI != null)
                {
                    // The progress bar is anchored at the target on the terrain plane, not at the
                    // player.
                    _digProgressUI.ShowProgress(new Vector3(_currentDigTarget.x, _currentDigTarget.y, 0f));
                }
            }
        }
        
        /// <summary>
        /// 更新挖掘状态
        /// 支持鼠标按住持续挖掘，精力耗尽时停止
        /// </summary>
        private void UpdateDiggingState()
        {
            // Nothing runs here unless StartDigging succeeded and no cancel has happened since.
            if (!_isDigging) return;
            
            // 检查体力是否耗尽
            if (IsStaminaExhausted())
            {
                CancelDigging();
                ShowStaminaExhaustedMessage();
                return;
            }
            
            // 检查是否应该停止挖掘（跑动或不在地面上）
            if (_characterController != null)
            {
                if (_characterController.IsRunning() || !_characterController.IsGrounded())
                {
                    CancelDigging();
                    return;
                }
            }
            
            // 计算当前鼠标位置（与挖掘目标一样限制在最大距离内）
            Vector2? currentMousePos = GetDigTargetPosition();
            
            // 检查鼠标是否还在目标上
            if (currentMousePos.HasValue)
            {
                float distanceToTarget = Vector2.Distance(_currentDigTarget, currentMousePos.Value);
                // Both points are clamped to within _maxDigDistance of the player, so a cursor
                // beyond reach counts as over the target at the reach limit it points to. With
                // both at 1, a cursor 3 units away stays on its clamped target and the dig goes on.
                _isMouseOverTarget = distanceToTarget <= _targetSwitchDistance;
                
                // 如果鼠标不在当前目标上，尝试切换目标
                if (!_isMouseOverTarget)
                {
                    // 计算新的挖掘目标（从当前鼠标位置）
                    Vector2? newTarget = GetDigTargetPosition();
                    
                    // 检查新目标是否与当前鼠标位置很近（在1格内）
                    if (newTarget.HasValue && 
                        Vector2.Distance(newTarget.Value, currentMousePos.Value) <= _targetSwitchDistance)
                    {
                        // 鼠标位置很近，切换到新目标
                        _currentDigTarget = newTarget.Value;
                        // Progress made on the previous target is discarded, so each target needs
                        // a full _excavationDuration of its own.
                        _digTimer = 0f; // 重置计时器，开始新目标的倒计时
                        _isMouseOverTarget = true;
                        
                        // 更新进度条显示（显示新的挖掘位置）
                        if (_digProgressUI != null)
                        {
                            _digProgressUI.SetTargetPosition(new Vector3(_currentDigTarget.x, _currentDigTarget.y, 0f));
                            _digProgressUI.UpdateProgress(0f); // 重置进度条为0
                        }
                    }
                    else
                    {
                        // 鼠标移动太远或不在有效挖掘目标上，暂停计时
                        _digTimer = 0f;
                        // 重置进度条
                        if (_digProgressUI != null)
                        {
                            _digProgressUI.UpdateProgress(0f);
                        }
                        // The return skips the timer step below, so the dig stays active with zero
                        // progress until the cursor is back within range.
                        return; // 等待鼠标靠近新目标
                    }
                }
            }
            else
            {
                // 鼠标移出有效区域，自动取消挖掘
                CancelDigging();
                // This happens only when the cursor ray misses the plane. A cursor that is merely
                // out of reach is clamped instead.
                return;
            }
            
            // 如果鼠标不在目标上，暂停计时（但保持挖掘状态）
            if (_isMouseOverTarget)
            {
                // 增加计时
                _digTimer += Time.deltaTime;
                
                // 更新挖掘进度条（HUD显示）
                if (_digProgressUI != null)
                {
                    // The progress value is a fraction of the duration, for example 0.75 s of 1.5
                    // s gives 0.5.
                    float progress = _digTimer / _excavationDuration;
                    _digProgressUI.UpdateProgress(progress);
                }
                
                // 每达到挖掘时间的所需时间后，挖掘一次
                if (_digTimer >= _excavationDuration)
                {
                    // One excavation is done per completed cycle. Holding the button repeats the
                    // cycle at the cursor's latest clamped point.
                    PerformExcavation();
                    
                    // 重置计时器
                    _digTimer = 0f;
                    
                    // 检查鼠标是否还在下压，如果还在下压则挖掘下一格
                    if (Input.GetMouseButton(0))
                    {
                        // 计算下一个挖掘目标（从当前鼠标位置）
                        Vector2? nextTarget = GetDigTargetPosition();
                        
                        // The timer has already been reset, so the next target starts its cycle
                        // from zero.
                        if (nextTarget.HasValue)
                        {
                            // 始终在新目标位置挖掘
                            _currentDigTarget = nextTarget.Value;
                            _isMouseOverTarget = true; // 重置标记，允许挖掘新位置
                            
                            // 重置进度条
                            if (_digProgressUI != null)
                            {
                                _digProgressUI.SetTargetPosition(new Vector3(_currentDigTarget.x, _currentDigTarget.y, 0f));
                                _digProgressUI.UpdateProgress(0f);
                            }
                        }
                        else
                        {
                            // 鼠标超出挖掘范围，取消挖掘
                            CancelDigging();
                            return;
                        }
                    }
                    else
                    {
                        // 鼠标已松开，取消挖掘
                        CancelDigging();
                        return;
                    }
                }
            }
            else
            {
                // 鼠标不在目标上，重置计时器
                _digTimer = 0f;
                if (_digProgressUI != null)
                {
                    _digProgressUI.UpdateProgress(0f);
                }
            }
        }
        
        /// <summary>
        /// 取消挖掘
        /// </summary>
        private void CancelDigging()
        {
            // Returning early makes repeated cancels in the same frame harmless, since the
            // animation stop and the UI hide run only once.
            if (!_isDigging) return;
            
            _isDigging = false;
            _digTimer = 0f; // 重置计时器
            
            // 停止挖掘动画（会自动播放挖掘结束动画）
            if (_characterController != null)
            {
                // The controller may be null here even though StartDigging requires it, because
                // OnStaminaDepleted can call this at any time.
                _characterController.StopDigging();
            }
            
            // 隐藏挖掘进度条
            if (_digProgressUI != null)
            {
                _digProgressUI.HideProgress();
            }
        }
        
        /// <summary>
        /// 获取挖掘目标位置（限制在最大距离内）
        /// </summary>
        private Vector2? GetDigTargetPosition()
        {
            Vector2? mousePos = GetMouseWorldPosition();
            if (!mousePos.HasValue)
            {
                return null;
            }
            
            // The player's z value is dropped, so reach is measured only in the x/y plane.
            Vector2 playerPos = new Vector2(_playerTransform.position.x, _playerTransform.position.y);
            Vector2 targetPos = mousePos.Value;
            
            // 计算距离
            float distance = Vector2.Distance(playerPos, targetPos);
            
            // 如果超出最大距离，限制在最大距离内
            if (distance > _maxDigDistance)
            {
                // The point is moved back along the player-to-cursor line to the reach limit. For
                // example, with the player at (0,0), the cursor at (3,4) and a reach of 1, the
                // target is (0.6,0.8).
                Vector2 direction = (targetPos - playerPos).normalized;
                targetPos = playerPos + direction * _maxDigDistance;
            }
            
            return targetPos;
        }
        
        /// <summary>
        /// 获取鼠标世界坐标
        /// </summary>
        private Vector2? GetMouseWorldPosition()
        {
            // 对于2.5D地形，平面在Z=0
            float planeZ = 0f;
            
            // The plane has a +Z normal through the origin, which is the z = 0 surface the terrain
            // lies on.
            Plane plane = new Plane(Vector3.forward, planeZ);
            Ray ray = _mainCamera.ScreenPointToRay(Input.mousePosition);
            
            // Raycast returns false when the ray is parallel to the plane or meets it only behind
            // the camera, and that becomes null.
            if (plane.Raycast(ray, out float distance))
            {
                Vector3 worldPos = ray.GetPoint(distance);
                return new Vector2(worldPos.x, worldPos.y);
            }
            
            return null;
        }
        
        /// <summary>
        /// 执行挖掘操作
        /// </summary>
        private void PerformExcavation()
        {
            if (_terrain == null) return;
            
            // The terrain is given the target as it was after clamping and any retargeting, never
            // the raw cursor position.
            _terrain.ExcavateAt(_currentDigTarget, _excavationRadius, _excavationStrength);
            
            // 播放挖掘音效
            if (AudioManager.Instance != null)
            {
                // The sound is requested only if an AudioManager instance exists; the excavation
                // itself does not depend on it.
                AudioManager.Instance.PlaySFX("SFX_Dig", false, 1.0f); // 使用挖掘音效
            }
        }
        
        /// <summary>
        /// 检查体力是否耗尽
        /// </summary>
        private bool IsStaminaExhausted()
        {
            if (_staminaSystem != null)
            {
                // A dedicated stamina system takes priority, and zero or below counts as
                // exhausted.
                return _staminaSystem.CurrentStamina <= 0f;
            }
            
            // 如果没有体力系统组件，检查角色控制器
            if (_characterController != null)
            {
                return _characterController.IsStaminaExhausted();
            }
            
            // With neither source present, stamina never blocks digging.
            return false;
        }
        
        /// <summary>
        /// 显示体力耗尽提示
        /// </summary>
        private void ShowStaminaExhaustedMessage()
        {
            // This is only a console log; no on-screen message is shown.
            Debug.Log("体力耗尽！无法挖掘");
        }
        
        /// <summary>
        /// 体力耗尽回调
        /// </summary>
        private void OnStaminaDepleted()
        {
            // 取消挖掘
            CancelDigging();
            // This event cancels the dig even on frames where Update has not yet polled stamina.
            ShowStaminaExhaustedMessage();
        }
        
        private void OnDestroy()
        {
            // 清理事件订阅
            if (_staminaSystem != null)
            {
                // This is the counterpart of the subscription made in Start.
                _staminaSystem.OnStaminaDepleted -= OnStaminaDepleted;
            }
        }
        
        /// <summary>
        /// 绘制调试信息
        /// </summary>
        private void OnDrawGizmos()
        {
            // The camera is required because GetMouseWorldPosition uses it without checking.
            if (_playerTransform == null || _mainCamera == null) return;
            
            // 绘制玩家挖掘范围（最大距离）
            Gizmos.color = new Color(0, 1, 0, 0.2f);
            // Gizmo drawing also runs in the editor, so it reads the current serialized reach and
            // radius without entering play mode.
            Gizmos.DrawWireSphere(_playerTransform.position, _maxDigDistance);
            
            // 绘制当前挖掘目标
            Gizmos.color = new Color(1, 0.5f, 0, 0.5f);
            Vector2? mousePos = GetMouseWorldPosition();
            if (mousePos.HasValue)
            {
                // 限制在最大距离内
                Vector2 playerPos = new Vector2(_playerTransform.position.x, _playerTransform.position.y);
                Vector2 targetPos = mousePos.Value;
                float distance = Vector2.Distance(playerPos, targetPos);
                // This repeats the clamp from GetDigTargetPosition, so the orange sphere shows
                // where a new dig would start.
                if (distance > _maxDigDistance)
                {
                    Vector2 direction = (targetPos - playerPos).normalized;
                    targetPos = playerPos + direction * _maxDigDistance;
                }
                
                Gizmos.DrawWireSphere(new Vector3(targetPos.x, targetPos.y, 0), _excavationRadius);
                
                // 绘制连线（显示挖掘方向）
                Gizmos.color = new Color(1, 0.5f, 0, 0.8f);
                Gizmos.DrawLine(_playerTransform.position, new Vector3(targetPos.x, targetPos.y, 0));
                
                // 绘制挖掘目标切换范围（1格范围）
                if (_isDigging)
                {
                    Gizmos.color = new Color(0, 0, 1, 0.3f);
                    // The blue sphere marks the stored target with the switch distance as its
                    // radius; the timer keeps running only while the clamped cursor is inside it.
                    Gizmos.DrawWireSphere(new Vector3(_currentDigTarget.x, _currentDigTarget.y, 0), _targetSwitchDistance);
                }
            }
        }
    }
}
