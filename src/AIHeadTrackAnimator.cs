/*
 * Drives a Humanoid Animator's look-at IK toward a world position that eases in over time. Update
 * smooths the overall weight toward lookAtWeight and, while no target is set, points the target at
 * a spot in front of the character. OnAnimatorIK then eases the actual look position toward that
 * target, lowers the weight for far points and hands both to the Animator. SetLookTarget,
 * ClearLookTarget and SetEnabled switch between an explicit target and the forward default, either
 * smoothly or by snapping the smoothed state at once.
 */
using UnityEngine;

/// <summary>
/// AI头部追踪与朝向系统（Humanoid LookAt版本）
/// 使用Unity Humanoid的LookAt IK系统，通过OnAnimatorIK实现平滑的头部和身体朝向控制
/// 与Animator的Humanoid系统完全集成
/// </summary>
public class AIHeadTrackAnimator : MonoBehaviour
{
    /// <summary>
    /// 看向权重（0-1，控制看向的强度）
    /// </summary>
    [Header("LookAt配置")]
    [Tooltip("LookAt权重（0-1）")]
    [Range(0f, 1f)]
    public float lookAtWeight;

    /// <summary>
    /// 身体权重（0-1，控制身体跟随看向目标的程度）
    /// 重要：应该低于头部权重，确保头部看向目标时视线稳定
    /// </summary>
    [Tooltip("身体权重（0-1，身体跟随头部转动的程度）")]
    [Range(0f, 1f)]
    public float bodyWeight = 0.2f;

    /// <summary>
    /// 头部权重（0-1，控制头部看向目标的程度）
    /// 重要：头部权重应该高于身体权重，确保视线稳定
    /// </summary>
    [Tooltip("头部权重（0-1）")]
    [Range(0f, 1f)]
    public float headWeight = 0.8f;

    /// <summary>
    /// 眼睛权重（0-1，控制眼睛看向目标的程度）
    /// </summary>
    [Tooltip("眼睛权重（0-1）")]
    [Range(0f, 1f)]
    public float eyesWeight = 0.5f;

    /// <summary>
    /// Clamp权重（0-1，限制身体和头部转动的程度）
    /// </summary>
    [Tooltip("Clamp权重（0-1，限制转动程度的权重）")]
    [Range(0f, 1f)]
    public float clampWeight = 0.5f;

    /// <summary>
    /// 看向位置偏移
    /// </summary>
    [Tooltip("看向位置偏移")]
    public Vector3 lookAtOffset = new Vector3(0, 0.5f, 0);

    /// <summary>
    /// 平滑过渡时间
    /// </summary>
    [Header("状态控制")]
    [Tooltip("平滑过渡时间（秒）")]
    public float smoothTime = 0.3f;

    /// <summary>
    /// 最大看向距离
    /// </summary>
    [Tooltip("最大看向距离")]
    public float maxLookDistance = 50f;

    /// <summary>
    /// 是否启用看向
    /// </summary>
    [Tooltip("是否启用看向")]
    public bool enabledLooking = true;

    // 内部状态
    private Animator _animator;
    /// <summary>
    /// Position the look is heading for; while _hasValidTarget is false, Update overwrites it each
    /// frame with the forward default.
    /// </summary>
    private Vector3 _targetPosition;
    /// <summary>
    /// Smoothed position actually sent to the Animator; it starts at the world origin, so unless
    /// SetLookTarget is called with immediate, the first frames ease in from there.
    /// </summary>
    private Vector3 _currentLookAtPosition;
    private Vector3 _lookAtVelocity = Vector3.zero; // 用于SmoothDamp的速度跟踪
    /// <summary>
    /// Weight eased toward lookAtWeight; it starts at 0 and lookAtWeight has no initializer, so
    /// nothing is applied until lookAtWeight is raised in the Inspector or through SetLookWeight.
    /// </summary>
    private float _currentWeight;
    private float _weightVelocity; // 用于SmoothDamp的速度跟踪
    private Transform _defaultLookTarget; // 默认看向目标（前方）
    private Vector3 _defaultLookPosition;
    private bool _hasValidTarget = false;

    /// <summary>
    /// 初始化
    /// </summary>
    private void Start()
    {
        _animator = GetComponent<Animator>();
        if (_animator == null)
        {
            Debug.LogError($"[AIHeadTrackAnimator] {gameObject.name} 缺少Animator组件！");
            enabled = false;
            return;
        }

        if (!_animator.isHuman)
        {
            Debug.LogWarning($"[AIHeadTrackAnimator] {gameObject.name} 的Animator未使用Humanoid Avatar，LookAt可能无法正常工作");
        }

        // 创建默认看向目标（前方偏上的位置）
        InitializeDefaultLookTarget();
    }
    
    /// <summary>
    /// 初始化默认看向目标
    /// </summary>
    private void InitializeDefaultLookTarget()
    {
        GameObject defaultTargetObj = new GameObject($"{gameObject.name}_DefaultLookTarget");
        defaultTargetObj.transform.SetParent(transform);
        defaultTargetObj.transform.localPosition = Vector3.zero;
        _defaultLookTarget = defaultTargetObj.transform;
        
        // 计算默认看向位置（角色前方2米，略高于地面）
        UpdateDefaultLookPosition();
    }
    
    /// <summary>
    /// 更新默认看向位置
    /// </summary>
    private void UpdateDefaultLookPosition()
    {
        if (_defaultLookTarget != null)
        {
            // 默认看正前方略高的位置
            Vector3 defaultPos = transform.position + transform.forward * 2f;
            // The height is reset from the root, so pitch is ignored. Example: a character at (0,
            // 0, 0) facing +Z gets (0, 1.5, 2); OnAnimatorIK later adds lookAtOffset, so with the
            // default offset the head aims at (0, 2, 2).
            defaultPos.y = transform.position.y + 1.5f; // 略高于地面
            _defaultLookTarget.position = defaultPos;
            _defaultLookPosition = defaultPos;
        }
    }

    /// <summary>
    /// 每帧更新
    /// </summary>
    private void Update()
    {
        // While looking is off the weight is not updated here; SetEnabled(false) has already
        // zeroed it.
        if (!enabledLooking || _animator == null) return;

        // 平滑过渡权重
        float targetWeight = enabledLooking ? lookAtWeight : 0f;
        // _weightVelocity carries the rate of change between frames; the immediate paths reset it
        // to 0.
        _currentWeight = Mathf.SmoothDamp(_currentWeight, targetWeight, ref _weightVelocity, smoothTime);
        
        // 更新默认看向位置（保持前方朝向）
        UpdateDefaultLookPosition();
        
        // 如果没有有效目标，使用默认看向位置
        if (!_hasValidTarget)
        {
            // Only the no-target case is refreshed, so an explicit target stays fixed until
            // SetLookTarget or ClearLookTarget changes it.
            _targetPosition = _defaultLookPosition;
        }
    }

    /// <summary>
    /// Animator IK回调 - 核心LookAt设置
    /// </summary>
    private void OnAnimatorIK(int layerIndex)
    {
        // Unity calls this for each Animator layer with IK Pass enabled, after Update in the same
        // frame. Below 0.01 nothing is set, which skips the first moments of a fade-in.
        if (!enabledLooking || _animator == null || _currentWeight < 0.01f)
        {
            return; // 权重过低时跳过
        }

        // 平滑插值看向位置（确保视线平滑）
        _currentLookAtPosition = Vector3.SmoothDamp(
            _currentLookAtPosition,
            _targetPosition,
            ref _lookAtVelocity,
            smoothTime
        );

        // 根据距离计算实际权重（平滑距离下降）
        float distance = Vector3.Distance(transform.position, _currentLookAtPosition);
        // Points within maxLookDistance keep full weight; beyond it the weight falls off as
        // max/distance. For example, 50 / 100 = 0.5, so with _currentWeight 0.8 the final weight
        // is 0.4. Distance runs from the root to the smoothed point, before lookAtOffset is added.
        float distanceWeight = distance <= maxLookDistance 
            ? 1f 
            : Mathf.Clamp01(maxLookDistance / distance);

        // 计算最终权重
        float finalWeight = _currentWeight * distanceWeight;

        // 设置看向位置
        _animator.SetLookAtPosition(_currentLookAtPosition + lookAtOffset);

        // 设置看向权重（关键：头部权重高于身体权重）
        _animator.SetLookAtWeight(
            finalWeight,              // 总权重
            bodyWeight,               // 身体权重（低）
            headWeight,               // 头部权重（高）
            eyesWeight,               // 眼睛权重
            clampWeight               // Clamp权重
        );
    }

    /// <summary>
    /// 设置看向目标
    /// </summary>
    /// <param name="targetPosition">目标位置</param>
    /// <param name="immediate">是否立即切换（不平滑）</param>
    public void SetLookTarget(Vector3 targetPosition, bool immediate = false)
    {
        _targetPosition = targetPosition;
        _hasValidTarget = true;

        // Snapping also zeroes both velocities, so the next SmoothDamp starts from rest instead of
        // carrying motion toward the previous target.
        if (immediate)
        {
            _currentLookAtPosition = targetPosition;
            _currentWeight = lookAtWeight;
            _weightVelocity = 0f;
            _lookAtVelocity = Vector3.zero;
        }
    }

    /// <summary>
    /// 清除看向目标（恢复到默认看向）
    /// </summary>
    /// <param name="immediate">是否立即恢复（不平滑）</param>
    public void ClearLookTarget(bool immediate = false)
    {
        _hasValidTarget = false;

        // The immediate path drops the weight to 0; while enabledLooking is true, Update then
        // eases it back toward lookAtWeight while the look aims at the forward default.
        if (immediate)
        {
            _currentWeight = 0f;
            _weightVelocity = 0f;
            _currentLookAtPosition = _defaultLookPosition;
            _lookAtVelocity = Vector3.zero;
        }
    }

    /// <summary>
    /// 设置LookAt权重
    /// </summary>
    /// <param name="weight">权重值（0-1）</param>
    public void SetLookWeight(float weight)
    {
        // Values outside 0..1 are clamped, e.g. 1.5 becomes 1; the smoothed weight then eases
        // toward the new value.
        lookAtWeight = Mathf.Clamp01(weight);
    }

    /// <summary>
    /// 设置身体权重
    /// </summary>
    /// <param name="weight">权重值（0-1）</param>
    public void SetBodyWeight(float weight)
    {
        bodyWeight = Mathf.Clamp01(weight);
    }

    /// <summary>
    /// 设置头部权重
    /// </summary>
    /// <param name="weight">权重值（0-1）</param>
    public void SetHeadWeight(float weight)
    {
        headWeight = Mathf.Clamp01(weight);
    }

    /// <summary>
    /// 启用或禁用看向
    /// </summary>
    /// <param name="enabled">是否启用</param>
    public void SetEnabled(bool enabled)
    {
        enabledLooking = enabled;
        if (!enabled)
        {
            // Disabling snaps the weight to 0 and the look position to the forward default, so
            // re-enabling fades in from there.
            ClearLookTarget(true); // 立即清除
        }
    }

    /// <summary>
    /// 获取当前看向位置（用于调试）
    /// </summary>
    public Vector3 GetCurrentLookPosition()
    {
        return _currentLookAtPosition;
    }

    /// <summary>
    /// 获取当前权重（用于调试）
    /// </summary>
    public float GetCurrentWeight()
    {
        return _currentWeight;
    }
}
