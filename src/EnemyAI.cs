/*
 * Runs one enemy as a three-state machine (Idle, Attack, Tracking) driven from Update, with
 * coroutines for the timed parts: patrolling, the surprised reaction, the tracking wait and the
 * disappointed reaction. Each frame it advances the attack cooldown, dispatches on currentState,
 * mirrors movement and state into Animator parameters, then aims the head-tracking component.
 * Sightings come from a range, view-cone and raycast test, which also records the player's last
 * known position for the tracking search. Attack end and reaction ends are also reported back
 * through public methods called by animation events, which clear the busy flags the state logic
 * checks.
 */
using UnityEngine;
using UnityEngine.AI;
using System.Collections;

public class EnemyAI : MonoBehaviour
{
    [Header("状态设置")]
    public AIState currentState = AIState.Idle;

    [Header("巡逻设置")]
    public Transform[] patrolPoints;
    public float waitTimeAtPoint = 3f;
    /// <summary>
    /// Index into patrolPoints; it wraps with a modulo, so with three points the order is 0, 1, 2,
    /// 0, and so on.
    /// </summary>
    private int currentPatrolIndex = 0;
    private bool isMovingToNextPoint = false;

    [Header("视野设置")]
    public float sightRange = 15f;
    /// <summary>
    /// Full cone width in degrees; the sight test allows half of it on each side of forward, so 90
    /// means within 45 degrees.
    /// </summary>
    public float fieldOfView = 90f;
    public float attackRange = 3f;
    /// <summary>
    /// Layers the sight ray counts as the player; every layer outside this mask counts as an
    /// obstacle.
    /// </summary>
    public LayerMask targetMask;
    public LayerMask obstacleMask;

    [Header("追踪设置")]
    public float trackingTimeout = 5f;
    private Transform player;
    /// <summary>
    /// Written only by a successful CanSeePlayer, so it holds the player's position from the last
    /// frame the player was seen.
    /// </summary>
    private Vector3 lastKnownPlayerPosition;
    private float timeSinceLastSight = 0f;
    /// <summary>
    /// While true, UpdateHeadTracking turns head tracking off, overriding the per-state settings.
    /// </summary>
    private bool isPlayingDisappointed = false;

    [Header("攻击设置")]
    public float attackDmg = 30f;
    public float attackCooldown = 2f;
    public float attackAnimationLength = 1.5f;
    /// <summary>
    /// Also blocks UpdateIdleState from starting a second surprise while one is running.
    /// </summary>
    private bool isPlayingSurprised = false;
    private bool isAttackOnCooldown = false;
    /// <summary>
    /// Seconds of cooldown left; counted down by UpdateCooldown while isAttackOnCooldown is set.
    /// </summary>
    private float currentCooldownTimer = 0f;
    /// <summary>
    /// Set by ExecuteAttack and cleared by the attack-end animation event or by switching to
    /// Tracking or Idle; it blocks new attacks and movement toward the player.
    /// </summary>
    private bool isAttacking = false;

    [Header("音效")]
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip attackAudioClip;
    [SerializeField] private AudioClip angryAudioClip;
    [SerializeField] private AudioClip signAudioClip;
    [Header("动画时长")]
    public float surprisedAnimationLength = 2f;
    public float disappointedAnimationLength = 2f;
    private bool hasPlayedAngrySound = false;
    private bool hasPlayedAttackSound = false;
    /// <summary>
    /// Hashing parameter names once avoids a string lookup on each Animator call; the "State"
    /// integer below is still set by name.
    /// </summary>
    private static readonly int AnimSurprised = Animator.StringToHash("Surprised");
    private static readonly int AnimAttack = Animator.StringToHash("Attack");
    private static readonly int AnimDisappointed = Animator.StringToHash("Disappointed");
    private static readonly int AnimSpeed = Animator.StringToHash("Speed");
    private static readonly int AnimIsAttacking = Animator.StringToHash("IsAttacking");
    private static readonly int AnimIsMoving = Animator.StringToHash("IsMoving");
    
    [Header("组件引用")]
    private NavMeshAgent navMeshAgent;
    private Animator animator;

    [Header("头部跟踪")]
    public AIHeadTrackAnimator headTrack;
    
    [Header("LookAt行为配置")]
    public float attackLookWeight = 0.8f;
    public float trackingLookWeight = 0.6f;
    public float surprisedLookWeight = 1.0f;
    public float attackBodyWeight = 0.1f;
    public float trackingBodyWeight = 0.2f;
    
    /// <summary>
    /// Handle to the patrol coroutine, kept so a sighting or a new patrol can stop the old one.
    /// </summary>
    private Coroutine currentCoroutine;
    /// <summary>
    /// Handle to the tracking wait, kept so a new sighting or a new tracking pass can stop it.
    /// </summary>
    private Coroutine trackingWaitCoroutine;

    void Start()
    {
        navMeshAgent = GetComponent<NavMeshAgent>();
        animator = GetComponent<Animator>();
        // Needs an object tagged Player when Start runs; without one, .transform throws and the
        // rest of Start is skipped.
        player = GameObject.FindGameObjectWithTag("Player").transform;

        InitializeAudioSource();

        // With fewer than two points, no patrol starts and the enemy stands still, but Update
        // still checks for the player while in Idle.
        if (patrolPoints.Length >= 2)
        {
            StartIdleState();
        }
        else
        {
            Debug.LogError("至少需要两个巡逻点！");
        }

        // Uses the assigned component, else one on this object, else adds one, so the setup below
        // always has a target.
        if (headTrack == null)
        {
            headTrack = GetComponent<AIHeadTrackAnimator>();
            if (headTrack == null)
            {
                headTrack = gameObject.AddComponent<AIHeadTrackAnimator>();
            }
        }

        if (headTrack != null)
        {
            headTrack.bodyWeight = 0.2f;
            headTrack.headWeight = 0.8f;
            headTrack.eyesWeight = 0.5f;
            headTrack.clampWeight = 0.5f;
            headTrack.smoothTime = 0.3f;
            headTrack.maxLookDistance = 50f;
        }
    }

    void InitializeAudioSource()
    {
        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
            if (audioSource == null)
            {
                audioSource = gameObject.AddComponent<AudioSource>();
                Debug.Log($"已为{gameObject.name}添加AudioSource组件");
            }
        }
        
        // 配置AudioSource为3D音效
        audioSource.spatialBlend = 1f;  // 完全3D音效
        audioSource.minDistance = 1f;   // 最小距离
        audioSource.maxDistance = 20f;  // 最大距离
        audioSource.playOnAwake = false; // 不自动播放
        audioSource.loop = false;       // 不循环
    }

    /// <summary>
    /// Called first in Update so a cooldown that runs out this frame already lets CanAttack succeed
    /// this frame. At the default 2 seconds and 60 fps this is about 120 frames.
    /// </summary>
    void UpdateCooldown()
    {
        if (isAttackOnCooldown)
        {
            currentCooldownTimer -= Time.deltaTime;
            if (currentCooldownTimer <= 0f)
            {
                isAttackOnCooldown = false;
                currentCooldownTimer = 0f;
            }
        }
    }

    void StartAttackCooldown()
    {
        isAttackOnCooldown = true;
        currentCooldownTimer = attackCooldown;
    }
    
    // 动画事件回调：攻击动画开始
    public void OnAttackAnimationStart()
    {
        // 动画开始时立即造成伤害
        TryDealDamage();
        // The hasPlayedAttackSound flag keeps the clip to once per attack even if the event fires
        // again; it is cleared when the attack ends.
        PlayAttackSound();
    }
    
    // 动画事件回调：攻击动画结束
    public void OnAttackAnimationEnd()
    {
        // Clearing isAttacking and starting the cooldown here is the normal way an attack ends, so
        // the animation must send this event.
        isAttacking = false;
        animator.SetBool(AnimIsAttacking, false);
        StartAttackCooldown();
        hasPlayedAttackSound = false; // 重置标志，为下次攻击做准备
    }
    
    // 动画事件回调：震惊动画结束
    public void OnSurprisedAnimationEnd()
    {
        // Clearing hasPlayedAngrySound allows the angry clip on the next surprise.
        isPlayingSurprised = false;
        hasPlayedAngrySound = false; // 重置愤怒音效标志
        Debug.Log("震惊动画播放完毕");
    }
    
    // 动画事件回调：沮丧动画结束
    public void OnDisappointedAnimationEnd()
    {
        isPlayingDisappointed = false;
        Debug.Log("沮丧动画播放完毕");
    }

    /// <summary>
    /// Only checks range and logs; the stamina damage is applied separately in ExecuteAttack.
    /// </summary>
    void TryDealDamage()
    {
        if (IsPlayerInAttackRange())
        {
            Debug.Log("对玩家造成伤害！");
        }
    }

    /// <summary>
    /// Maps the state enum to the Animator "State" integer: Idle 0, Attack 1, Tracking 2.
    /// </summary>
    void UpdateAnimationController()
    {
        // Speed is the agent's current speed as a fraction of its maximum, e.g. velocity 1.75 with
        // speed 3.5 gives 0.5; Clamp01 caps overshoot at 1.
        float speed = Mathf.Clamp01(navMeshAgent.velocity.magnitude / navMeshAgent.speed);
        animator.SetFloat(AnimSpeed, speed);
        
        bool isMoving = navMeshAgent.velocity.magnitude > 0.1f;
        animator.SetBool(AnimIsMoving, isMoving);
        
        switch (currentState)
        {
            case AIState.Idle:
                animator.SetInteger("State", 0);
                break;
            case AIState.Attack:
                animator.SetInteger("State", 1);
                break;
            case AIState.Tracking:
                animator.SetInteger("State", 2);
                break;
        }
    }

    /// <summary>
    /// The state handlers run before the animator and head-tracking updates, so those read the
    /// state after any switch made this frame.
    /// </summary>
    void Update()
    {
        UpdateCooldown();
        
        float speed = Mathf.Clamp01(navMeshAgent.velocity.magnitude / navMeshAgent.speed);
        animator.SetFloat(AnimSpeed, speed);
        
        bool isMoving = navMeshAgent.velocity.magnitude > 0.1f;
        animator.SetBool(AnimIsMoving, isMoving);
        
        switch (currentState)
        {
            case AIState.Idle:
                UpdateIdleState();
                break;
            case AIState.Attack:
                UpdateAttackState();
                break;
            case AIState.Tracking:
                UpdateTrackingState();
                break;
        }
        
        // UpdateAnimationController writes Speed and IsMoving again after the state handlers, so
        // those parameters reflect any stop or start ordered this frame.
        UpdateAnimationController();
        UpdateHeadTracking();
    }

    /// <summary>
    /// Picks a look target and weights per state: the live player position when visible, otherwise
    /// the last known position.
    /// </summary>
    void UpdateHeadTracking()
    {
        if (headTrack == null || player == null)
            return;

        switch (currentState)
        {
            case AIState.Attack:
                if (CanSeePlayer())
                {
                    headTrack.SetLookWeight(attackLookWeight);
                    headTrack.SetBodyWeight(attackBodyWeight);
                    headTrack.SetLookTarget(player.position, false);
                    headTrack.SetEnabled(true);
                }
                else
                {
                    headTrack.SetLookWeight(trackingLookWeight);
                    headTrack.SetBodyWeight(trackingBodyWeight);
                    headTrack.SetLookTarget(lastKnownPlayerPosition, false);
                    headTrack.SetEnabled(true);
                }
                break;
                
            case AIState.Tracking:
                headTrack.SetLookWeight(trackingLookWeight);
                headTrack.SetBodyWeight(trackingBodyWeight);
                headTrack.SetLookTarget(lastKnownPlayerPosition, false);
                headTrack.SetEnabled(true);
                break;
                
            case AIState.Idle:
                if (isPlayingSurprised && CanSeePlayer())
                {
                    headTrack.SetLookWeight(surprisedLookWeight);
                    headTrack.SetBodyWeight(0.5f);
                    headTrack.SetLookTarget(player.position, false);
                    headTrack.SetEnabled(true);
                }
                else
                {
                    headTrack.SetLookWeight(0f);
                    headTrack.SetEnabled(false);
                }
                break;
        }
        
        // These overrides come after the switch so they win over the per-state settings:
        // disappointment turns tracking off and an attack lowers body weight to 0.05.
        if (isPlayingDisappointed)
        {
            headTrack.SetLookWeight(0f);
            headTrack.SetEnabled(false);
        }
        
        if (isAttacking)
        {
            headTrack.SetBodyWeight(0.05f);
        }
    }
    
    void PlayAttackSound()
    {
        if (audioSource != null && attackAudioClip != null && !hasPlayedAttackSound)
        {
            audioSource.PlayOneShot(attackAudioClip);
            hasPlayedAttackSound = true;
            Debug.Log("播放攻击音效");
        }
    }
    
    void PlayAngrySound()
    {
        if (audioSource != null && angryAudioClip != null && !hasPlayedAngrySound)
        {
            audioSource.PlayOneShot(angryAudioClip);
            hasPlayedAngrySound = true;
            Debug.Log("播放愤怒音效");
        }
    }
    
    /// <summary>
    /// Has no once-only flag, unlike the angry and attack sounds; it plays each time the
    /// disappointed reaction starts.
    /// </summary>
    void PlaySignSound()
    {
        if (audioSource != null && signAudioClip != null)
        {
            audioSource.PlayOneShot(signAudioClip);
            Debug.Log("播放叹息音效");
        }
    }
    
    /// <summary>
    /// Has a side effect: a success refreshes lastKnownPlayerPosition and resets
    /// timeSinceLastSight, so every state that calls it also updates the search target.
    /// </summary>
    bool CanSeePlayer()
    {
        if (player == null) return false;
        
        Vector3 directionToPlayer = (player.position - transform.position);
        float distanceToPlayer = directionToPlayer.magnitude;
        
        if (distanceToPlayer > sightRange) return false;
        // Vector3.Angle works in 3D, so a player far above or below the enemy can fall outside the
        // cone even when straight ahead horizontally.
        if (Vector3.Angle(transform.forward, directionToPlayer) > fieldOfView / 2) return false;
        
        RaycastHit hit;
        // 射线击中玩家图层以外的碰撞体，说明视线被阻挡
        if (Physics.Raycast(transform.position + Vector3.up * 1f, directionToPlayer.normalized, out hit, distanceToPlayer, ~targetMask))
        {
            return false;
        }
        
        // Both rays start 1 unit above the pivot; the first one, which masks out the target
        // layers, fails the test if anything else lies in between, and this one confirms the first
        // target-layer hit is tagged Player.
        if (Physics.Raycast(transform.position + Vector3.up * 1f, directionToPlayer.normalized, out hit, distanceToPlayer, targetMask))
        {
            // 只有当射线击中玩家图层的碰撞体且该碰撞体是玩家时才继续
            if (hit.transform.CompareTag("Player"))
            {
                lastKnownPlayerPosition = player.position;
                timeSinceLastSight = 0f;
                return true;
            }
        }
        
        return false;
    }
    
    bool IsPlayerInAttackRange()
    {
        if (player == null) return false;
        
        float distance = Vector3.Distance(transform.position, player.position);
        return distance <= attackRange;
    }
    
    /// <summary>
    /// An attack needs the cooldown to be over, no attack in progress, and the player within
    /// attackRange.
    /// </summary>
    bool CanAttack()
    {
        return !isAttackOnCooldown && !isAttacking && IsPlayerInAttackRange();
    }
    
    void StartIdleState()
    {
        if (currentCoroutine != null)
        {
            StopCoroutine(currentCoroutine);
        }
        currentCoroutine = StartCoroutine(IdlePatrolRoutine());
    }
    
    /// <summary>
    /// The surprise coroutine is not stored, but it sets isPlayingSurprised before its first yield,
    /// so the next frame's check already refuses to start another one.
    /// </summary>
    void UpdateIdleState()
    {
        if (CanSeePlayer() && !isPlayingSurprised)
        {
            if (currentCoroutine != null)
            {
                StopCoroutine(currentCoroutine);
            }
            
            StartCoroutine(PlaySurprisedAndAttack());
        }
    }
    
    /// <summary>
    /// The loop ends when currentState leaves Idle; patrol is also stopped from outside through
    /// currentCoroutine.
    /// </summary>
    IEnumerator IdlePatrolRoutine()
    {
        while (currentState == AIState.Idle)
        {
            if (patrolPoints.Length > 0)
            {
                Vector3 targetPosition = patrolPoints[currentPatrolIndex].position;
                navMeshAgent.SetDestination(targetPosition);
                isMovingToNextPoint = true;
                
                // Waits for the path to finish computing before comparing distances, since
                // remainingDistance is not reliable while pathPending is true.
                yield return new WaitUntil(() => !navMeshAgent.pathPending && navMeshAgent.remainingDistance <= navMeshAgent.stoppingDistance);
                isMovingToNextPoint = false;
                
                yield return new WaitForSeconds(waitTimeAtPoint);
                currentPatrolIndex = (currentPatrolIndex + 1) % patrolPoints.Length;
            }
            yield return null;
        }
    }
    
    /// <summary>
    /// Stops the agent for surprisedAnimationLength seconds, then enters Attack. The length is a
    /// fixed wait, so it should match the clip length set in the Inspector.
    /// </summary>
    IEnumerator PlaySurprisedAndAttack()
    {
        isPlayingSurprised = true;
        
        navMeshAgent.isStopped = true;
        
        // 重置其他动画trigger，确保只有Surprised动画会播放
        animator.ResetTrigger(AnimAttack);
        animator.ResetTrigger(AnimDisappointed);
        animator.SetTrigger(AnimSurprised);
        PlayAngrySound();
        
        Debug.Log("开始播放震惊动画");
        
        yield return new WaitForSeconds(surprisedAnimationLength);
        
        Debug.Log("震惊动画播放完成，切换到攻击状态");
        isPlayingSurprised = false;
        navMeshAgent.isStopped = false;
        // The state changes only after the wait, so Idle stays current during the surprise and
        // head tracking uses the surprised look weight.
        SwitchToAttackState();
    }

    void SwitchToAttackState()
    {
        currentState = AIState.Attack;
        Debug.Log("切换到攻击状态");
        
        // Stopping the tracking wait also stops a disappointed reaction nested inside it, so a
        // sighting during that animation goes straight to Attack.
        if (trackingWaitCoroutine != null)
        {
            StopCoroutine(trackingWaitCoroutine);
            trackingWaitCoroutine = null;
        }
        
        isPlayingDisappointed = false;
        isPlayingSurprised = false;
        
        navMeshAgent.isStopped = false;
    }
    
    /// <summary>
    /// While the player is visible, it attacks when allowed, closes in when out of range, and holds
    /// position when in range but busy or cooling down; losing sight switches to Tracking.
    /// </summary>
    void UpdateAttackState()
    {
        if (CanSeePlayer())
        {
            if (CanAttack())
            {
                ExecuteAttack();
            }
            else if (!IsPlayerInAttackRange() && !isAttacking)
            {
                navMeshAgent.SetDestination(player.position);
                navMeshAgent.isStopped = false;
                Debug.Log("攻击状态下向玩家移动");
            }
            else if (IsPlayerInAttackRange() && (isAttacking || isAttackOnCooldown))
            {
                // The agent stays stopped in range until the cooldown ends and CanAttack calls
                // ExecuteAttack again.
                navMeshAgent.isStopped = true;
                if (!isAttacking && !isAttackOnCooldown)
                {
                    navMeshAgent.isStopped = false;
                }
            }
        }
        else
        {
            SwitchToTrackingState();
        }
    }
    
    /// <summary>
    /// The agent stops, and stamina is reduced at once by attackDmg, before the animation plays;
    /// only the attack-end event restarts the cycle.
    /// </summary>
    void ExecuteAttack()
    {
        navMeshAgent.isStopped = true;
        isAttacking = true;
        animator.SetBool(AnimIsAttacking, true);
        animator.SetTrigger(AnimAttack);
        
        StaminaSystem staminaSystem = player.GetComponent<StaminaSystem>();
        if (staminaSystem != null)
        {
            staminaSystem.ReduceStamina(attackDmg);
        }
        
        Debug.Log("执行攻击！");
    }
    
    /// <summary>
    /// Clears isAttacking because the attack-end event may never come once the player is out of
    /// view.
    /// </summary>
    void SwitchToTrackingState()
    {
        isAttacking = false;
        currentState = AIState.Tracking;
        Debug.Log($"切换到追踪状态，最后已知位置: {lastKnownPlayerPosition}");
        
        isPlayingDisappointed = false;
        isPlayingSurprised = false;
        
        // Heads for the position recorded the last time CanSeePlayer succeeded.
        navMeshAgent.SetDestination(lastKnownPlayerPosition);
        navMeshAgent.isStopped = false;
        timeSinceLastSight = 0f;
        
        if (trackingWaitCoroutine != null)
        {
            StopCoroutine(trackingWaitCoroutine);
        }
        // Any earlier wait is stopped first so only one tracking timer runs at a time.
        trackingWaitCoroutine = StartCoroutine(TrackingWaitRoutine());
    }
    
    /// <summary>
    /// Sighting here and the checks inside TrackingWaitRoutine both lead to SwitchToAttackState,
    /// which stops the wait routine, so the attack starts either way.
    /// </summary>
    void UpdateTrackingState()
    {
        if (CanSeePlayer())
        {
            SwitchToAttackState();
            return;
        }
    }
    
    IEnumerator TrackingWaitRoutine()
    {
        Debug.Log("开始追踪等待协程");
        
        // Phase one: follow the path to the last known position, checking for the player each
        // frame.
        while (navMeshAgent.pathPending || navMeshAgent.remainingDistance > navMeshAgent.stoppingDistance)
        {
            if (CanSeePlayer())
            {
                SwitchToAttackState();
                yield break;
            }
            yield return null;
        }
        
        Debug.Log("到达追踪点，开始等待5秒");
        
        // Phase two: count down trackingTimeout using frame deltas; a sighting during the count
        // goes back to Attack.
        float waitTime = trackingTimeout;
        while (waitTime > 0f)
        {
            if (CanSeePlayer())
            {
                SwitchToAttackState();
                yield break;
            }
            waitTime -= Time.deltaTime;
            yield return null;
        }
        
        Debug.Log("等待5秒未发现玩家，播放沮丧动画");
        // The animation runs nested inside this routine, so trackingWaitCoroutine stays busy until
        // Idle resumes, and stopping it (a new sighting) stops the animation too.
        yield return PlayDisappointedAnimation();
    }
    
    /// <summary>
    /// Stops the agent, plays the sigh, then returns to Idle after disappointedAnimationLength
    /// seconds.
    /// </summary>
    IEnumerator PlayDisappointedAnimation()
    {
        isPlayingDisappointed = true;
        
        navMeshAgent.isStopped = true;
        
        // 重置其他动画trigger，确保只有Disappointed动画会播放
        animator.ResetTrigger(AnimAttack);
        animator.ResetTrigger(AnimSurprised);
        animator.SetTrigger(AnimDisappointed);
        PlaySignSound();
        
        Debug.Log("开始播放沮丧动画");
        
        yield return new WaitForSeconds(disappointedAnimationLength);
        
        Debug.Log("沮丧动画播放完成，返回待机状态");
        // Runs inside trackingWaitCoroutine, so that routine ends here as patrol restarts.
        SwitchToIdleState();
    }
    
    /// <summary>
    /// Restarts patrol from currentPatrolIndex, so the enemy goes on to the same point it was
    /// heading for before the chase.
    /// </summary>
    void SwitchToIdleState()
    {
        isAttacking = false;
        currentState = AIState.Idle;
        navMeshAgent.isStopped = false;
        Debug.Log("切换回待机状态");
        StartIdleState();
    }
    
    /// <summary>
    /// Editor-only view of sight range (yellow), attack range (red), the view cone (cyan) and the
    /// patrol route (green).
    /// </summary>
    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, sightRange);
        
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, attackRange);
        
        // Rotates forward by half the view angle around Y only, so the drawn cone is flat even
        // though the sight test measures the angle in 3D.
        Vector3 leftBoundary = Quaternion.Euler(0, -fieldOfView / 2, 0) * transform.forward * sightRange;
        Vector3 rightBoundary = Quaternion.Euler(0, fieldOfView / 2, 0) * transform.forward * sightRange;
        
        Gizmos.color = Color.cyan;
        Gizmos.DrawRay(transform.position, leftBoundary);
        Gizmos.DrawRay(transform.position, rightBoundary);
        Gizmos.DrawLine(transform.position + leftBoundary, transform.position + rightBoundary);
        
        if (patrolPoints != null && patrolPoints.Length > 0)
        {
            Gizmos.color = Color.green;
            for (int i = 0; i < patrolPoints.Length; i++)
            {
                if (patrolPoints[i] != null)
                {
                    Gizmos.DrawSphere(patrolPoints[i].position, 0.5f);
                    
                    // Draws only the segments between neighbouring points; the return leg from the
                    // last point to the first, which patrol also walks, is not drawn.
                    if (i < patrolPoints.Length - 1 && patrolPoints[i + 1] != null)
                    {
                        Gizmos.DrawLine(patrolPoints[i].position, patrolPoints[i + 1].position);
                    }
                }
            }
        }
    }
}
