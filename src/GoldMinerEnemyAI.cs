/*
 * Runs an enemy that aims a swinging ray, fires a hook along it and reels it back, with
 * HookController on the spawned hook reporting Player contacts through HookHitPlayer. Each frame
 * Update ticks the attack cooldown, advances the current state, then refreshes two visuals from
 * the resulting state. One is a stretched box as the rope between anchor and live hook. The other
 * is a collider-free copy of the hook prefab that shows the aim while scanning. State changes in
 * this file go through SwitchState, whose exit and enter actions create and destroy hook objects.
 * Start needs a Player-tagged object and hookAnchorPoint.
 */
using UnityEngine;

/// <summary>
/// Drives one hook through a state machine. Scanning swings a ray in the plane normal to
/// scanPlaneNormal. Launching sends a hook out along the last scan direction. Retrieving or
/// Attacking pulls it back to the anchor, and then scanning resumes (after a hit, once Idle has
/// waited out the cooldown).
/// </summary>
public class GoldMinerEnemyAI : MonoBehaviour
{
    [Header("状态设置")]
    public MinerAIState currentState = MinerAIState.Idle;

    [Header("扫描设置")]
    public float maxSwingAngle = 45f;
    public float swingSpeed = 30f;
    public float scanRange = 20f;
    /// <summary>
    /// Seconds of accumulated unobstructed sight needed before a launch.
    /// </summary>
    public float detectionTime = 0.5f;

    [Header("钩爪设置")]
    public float hookLaunchSpeed = 15f;
    public float hookRetrieveSpeed = 10f;
    public float maxHookLength = 15f;
    public Transform hookAnchorPoint;
    public GameObject hookPrefab;

    [Header("攻击设置")]
    public float attackDamage = 20f;
    public float attackCooldown = 3f;
    /// <summary>
    /// False from the moment the hook returns after a hit until attackCooldown elapses; Idle polls
    /// it to resume scanning.
    /// </summary>
    private bool canAttack = true;

    [Header("视野设置")]
    public LayerMask targetMask;
    public LayerMask obstacleMask;

    private Transform player;
    /// <summary>
    /// Degrees about scanPlaneNormal away from scanCenterDirection, kept within plus or minus
    /// maxSwingAngle.
    /// </summary>
    private float currentSwingAngle = 0f;
    /// <summary>
    /// Grows while the player is in clear sight, decays by elapsed time when the ray hits nothing,
    /// and holds its value when the ray hits something else or the player is blocked.
    /// </summary>
    private float playerDetectionTimer = 0f;
    private bool playerDetected = false;
    private bool swingingRight = true;
    private GameObject currentHook;
    /// <summary>
    /// Aim-only copy of the hook prefab, destroyed at launch and rebuilt when the hook returns.
    /// </summary>
    private GameObject scanHook;
    private Collider hookCollider;

    [Header("扫描平面设置")]
    public Vector3 scanPlaneNormal = Vector3.forward;
    public Vector3 scanPlaneUp = Vector3.up;
    /// <summary>
    /// Direction at swing angle zero; the swing rotates it within the plane whose normal is
    /// scanPlaneNormal, and scanPlaneUp orients the hook models.
    /// </summary>
    public Vector3 scanCenterDirection = Vector3.right;

    public GameObject ropeBoxPrefab;
    private GameObject ropeBox;
    private Transform ropeContainer;
    [Header("绳子设置")]
    public float ropeThickness = 0.2f;
    public Material ropeMaterial;

    [Header("音效")]
    public AudioClip launchSound;
    public AudioClip retrieveSound;
    public AudioClip hitSound;
    private AudioSource audioSource;

    [Header("调试")]
    public bool showDebugRay = true;

    /// <summary>
    /// Distance from anchor to hook along hookDirection; grows in Launching and shrinks in
    /// Retrieving and Attacking.
    /// </summary>
    private float currentHookLength = 0f;
    /// <summary>
    /// Normalized scan direction from the latest Scanning frame; it fixes the line the hook travels
    /// for the whole shot.
    /// </summary>
    private Vector3 hookDirection;
    /// <summary>
    /// Per-launch guard so HookHitPlayer applies damage once; reset on entering Launching.
    /// </summary>
    private bool hasHitPlayer = false;
    private float currentCooldown = 0f;

    void Start()
    {
        player = GameObject.FindGameObjectWithTag("Player").transform;
        audioSource = GetComponent<AudioSource>();

        // Order matters: ropeContainer must exist before the rope box and scan hook are parented
        // to it, and the switch to Scanning comes last so its enter action resets the swing and
        // detection state.
        ropeContainer = new GameObject("RopeContainer").transform;
        ropeContainer.SetParent(transform);

        InitializeRopeBox();
        CreateScanHook();
        SwitchState(MinerAIState.Scanning);
    }

    void Update()
    {
        // The cooldown ticks before the state update so Idle sees canAttack on the frame it turns
        // true; the visuals run afterwards so they match any state switched to this frame.
        UpdateCooldown();

        switch (currentState)
        {
            case MinerAIState.Idle:
                UpdateIdleState();
                break;
            case MinerAIState.Scanning:
                UpdateScanningState();
                break;
            case MinerAIState.Launching:
                UpdateLaunchingState();
                break;
            case MinerAIState.Retrieving:
                UpdateRetrievingState();
                break;
            case MinerAIState.Attacking:
                UpdateAttackingState();
                break;
        }

        UpdateRopeTransform();
        UpdateScanHook();
    }

    void CreateScanHook()
    {
        if (scanHook != null)
            Destroy(scanHook);

        if (hookPrefab != null)
        {
            scanHook = Instantiate(hookPrefab, hookAnchorPoint.position, Quaternion.identity);
            scanHook.transform.SetParent(ropeContainer);
            scanHook.name = "ScanHook";

            // The display copy drops its collider so it takes no part in collisions; only the
            // launched hook carries one.
            Collider col = scanHook.GetComponent<Collider>();
            if (col != null)
                Destroy(col);
        }
    }

    void UpdateScanHook()
    {
        if (scanHook == null)
            return;

        bool isScanning = currentState == MinerAIState.Scanning;
        scanHook.SetActive(isScanning);

        if (!isScanning)
            return;

        Vector3 rotatedDirection = Quaternion.AngleAxis(currentSwingAngle, scanPlaneNormal) * scanCenterDirection;

        scanHook.transform.position = hookAnchorPoint.position;

        // LookRotation needs a non-zero direction, so near-zero results leave the previous
        // rotation.
        if (rotatedDirection.magnitude > 0.001f)
        {
            scanHook.transform.rotation = Quaternion.LookRotation(rotatedDirection, scanPlaneUp);
        }
    }

    void InitializeRopeBox()
    {
        if (ropeBox != null)
            Destroy(ropeBox);

        if (ropeBoxPrefab != null)
        {
            ropeBox = Instantiate(ropeBoxPrefab);
            ropeBox.transform.SetParent(ropeContainer);
            ropeBox.name = "RopeBox";

            if (ropeMaterial != null)
            {
                MeshRenderer renderer = ropeBox.GetComponent<MeshRenderer>();
                if (renderer != null)
                    renderer.material = ropeMaterial;
            }

            ropeBox.SetActive(false);
        }
        else
        {
            // Used when no prefab is set: a unit cube whose collider is removed so the rope has
            // none.
            ropeBox = GameObject.CreatePrimitive(PrimitiveType.Cube);
            ropeBox.transform.SetParent(ropeContainer);
            ropeBox.name = "RopeBox";

            Collider collider = ropeBox.GetComponent<Collider>();
            if (collider != null)
                Destroy(collider);

            if (ropeMaterial != null)
            {
                MeshRenderer renderer = ropeBox.GetComponent<MeshRenderer>();
                if (renderer != null)
                    renderer.material = ropeMaterial;
            }

            ropeBox.SetActive(false);
        }
    }

    void UpdateRopeTransform()
    {
        if (ropeBox == null)
            return;

        // The rope shows only while a hook is out; in Scanning and Idle it is hidden.
        bool isRopeActive = currentState == MinerAIState.Launching ||
                            currentState == MinerAIState.Retrieving ||
                            currentState == MinerAIState.Attacking;

        ropeBox.SetActive(isRopeActive);

        if (!isRopeActive)
            return;

        Vector3 startPoint = hookAnchorPoint.position;
        Vector3 endPoint = startPoint;

        if (currentHook != null)
        {
            endPoint = currentHook.transform.position;
        }

        // The unit cube is stretched along its local x: LookRotation points z at the hook and the
        // 90 degree turn about y lays x along that line. Example: anchor (0,1,0) and hook (4,1,0)
        // give position (2,1,0) and x scale 4. With no hook the length is 0 and the last rotation
        // stays.
        Vector3 midPoint = (startPoint + endPoint) * 0.5f;
        Vector3 direction = endPoint - startPoint;
        float distance = direction.magnitude;

        ropeBox.transform.position = midPoint;

        if (distance > 0.001f)
        {
            ropeBox.transform.rotation = Quaternion.LookRotation(direction);
            ropeBox.transform.rotation *= Quaternion.Euler(0f, 90f, 0f);
        }

        ropeBox.transform.localScale = new Vector3(distance, ropeThickness, ropeThickness);
    }

    void SwitchState(MinerAIState newState)
    {
        MinerAIState oldState = currentState;
        // currentState is set before the exit action runs so OnStateExit can branch on the
        // destination state.
        currentState = newState;

        OnStateExit(oldState);
        OnStateEnter(newState);
    }

    void OnStateEnter(MinerAIState state)
    {
        switch (state)
        {
            case MinerAIState.Scanning:
                // Each scan starts at the center direction swinging toward positive angles, with
                // detection cleared.
                currentSwingAngle = 0f;
                swingingRight = true;
                playerDetected = false;
                playerDetectionTimer = 0f;
                break;

            case MinerAIState.Launching:
                if (scanHook != null)
                {
                    // The scan hook is recreated on leaving Retrieving for Scanning or Attacking
                    // for Idle, so only one hook is visible at a time.
                    Destroy(scanHook);
                    scanHook = null;
                }
                CreateHook();
                hasHitPlayer = false;
                if (launchSound != null && audioSource != null)
                    audioSource.PlayOneShot(launchSound);
                break;

            case MinerAIState.Retrieving:
                if (retrieveSound != null && audioSource != null)
                    audioSource.PlayOneShot(retrieveSound);
                break;

            case MinerAIState.Attacking:
                if (hitSound != null && audioSource != null)
                    audioSource.PlayOneShot(hitSound);
                break;
        }
    }

    void OnStateExit(MinerAIState state)
    {
        switch (state)
        {
            case MinerAIState.Retrieving:
                if (currentState == MinerAIState.Scanning)
                {
                    CreateScanHook();
                }
                break;

            case MinerAIState.Attacking:
                // The cooldown starts when the hook has come back, not at the moment of the hit.
                StartAttackCooldown();
                if (currentState == MinerAIState.Idle)
                {
                    CreateScanHook();
                }
                break;
        }
    }

    void UpdateIdleState()
    {
        if (canAttack)
        {
            SwitchState(MinerAIState.Scanning);
        }
    }

    void UpdateScanningState()
    {
        // The swing advances first so the ray, hookDirection and the scan hook all use this
        // frame's angle.
        UpdateSwingAngle();

        Vector3 rotatedDirection = Quaternion.AngleAxis(currentSwingAngle, scanPlaneNormal) * scanCenterDirection;
        hookDirection = rotatedDirection.normalized;

        if (showDebugRay)
        {
            Debug.DrawRay(hookAnchorPoint.position, rotatedDirection * scanRange, Color.yellow);
        }

        RaycastHit hit;
        // The first raycast finds the nearest collider on targetMask; the second looks for any
        // obstacleMask collider closer than that hit, which blocks sight. Example: with
        // detectionTime 0.5 at 60 frames per second, about 30 frames of clear sight launch the
        // hook.
        if (Physics.Raycast(hookAnchorPoint.position, rotatedDirection, out hit, scanRange, targetMask))
        {
            if (hit.transform.CompareTag("Player"))
            {
                bool hasObstacle = Physics.Raycast(hookAnchorPoint.position, rotatedDirection, hit.distance, obstacleMask);

                if (!hasObstacle)
                {
                    playerDetected = true;
                    playerDetectionTimer += Time.deltaTime;

                    if (playerDetectionTimer >= detectionTime)
                    {
                        SwitchState(MinerAIState.Launching);
                    }
                }
            }
        }
        else
        {
            playerDetected = false;
            playerDetectionTimer = Mathf.Max(0f, playerDetectionTimer - Time.deltaTime);
        }
    }

    void UpdateSwingAngle()
    {
        // Ping-pongs between the bounds, clamping on the frame it passes one. With swingSpeed 30
        // and maxSwingAngle 45, the first sweep from 0 to 45 takes 1.5 s and each full sweep to
        // -45 takes 3 s.
        if (swingingRight)
        {
            currentSwingAngle += swingSpeed * Time.deltaTime;
            if (currentSwingAngle >= maxSwingAngle)
            {
                currentSwingAngle = maxSwingAngle;
                swingingRight = false;
            }
        }
        else
        {
            currentSwingAngle -= swingSpeed * Time.deltaTime;
            if (currentSwingAngle <= -maxSwingAngle)
            {
                currentSwingAngle = -maxSwingAngle;
                swingingRight = true;
            }
        }
    }

    void CreateHook()
    {
        if (currentHook != null)
            Destroy(currentHook);

        if (hookPrefab != null)
        {
            // The hook starts at the anchor facing the scanned direction and, like the other
            // visuals, sits under ropeContainer.
            currentHook = Instantiate(hookPrefab, hookAnchorPoint.position, Quaternion.LookRotation(hookDirection, scanPlaneUp));

            currentHook.transform.SetParent(ropeContainer);

            hookCollider = currentHook.GetComponent<Collider>();
            // Made a trigger so contacts arrive through HookController.OnTriggerEnter instead of
            // pushing bodies.
            if (hookCollider != null)
                hookCollider.isTrigger = true;

            // The controller is added when the prefab lacks one, and it is told which AI owns this
            // hook.
            HookController hookController = currentHook.GetComponent<HookController>();
            if (hookController == null)
                hookController = currentHook.AddComponent<HookController>();

            hookController.Initialize(this);
        }
        else
        {
            Debug.LogError("钩爪预制体未设置！");
        }

        currentHookLength = 0f;
    }

    void UpdateLaunchingState()
    {
        if (currentHook == null)
            return;

        // Example: hookLaunchSpeed 15 and maxHookLength 15 send the hook out in about one second;
        // the last step may pass the limit by up to one frame's travel before Retrieving takes
        // over.
        float moveDistance = hookLaunchSpeed * Time.deltaTime;
        currentHookLength += moveDistance;

        Vector3 newPosition = hookAnchorPoint.position + hookDirection * currentHookLength;
        currentHook.transform.position = newPosition;

        if (currentHookLength >= maxHookLength)
        {
            SwitchState(MinerAIState.Retrieving);
        }
    }

    void UpdateRetrievingState()
    {
        if (currentHook == null)
            return;

        // At hookRetrieveSpeed 10 a full 15-unit line takes about 1.5 s; within 0.1 of the anchor
        // the hook is destroyed and scanning restarts.
        float moveDistance = hookRetrieveSpeed * Time.deltaTime;
        currentHookLength -= moveDistance;

        Vector3 newPosition = hookAnchorPoint.position + hookDirection * currentHookLength;
        currentHook.transform.position = newPosition;

        if (currentHookLength <= 0.1f)
        {
            Destroy(currentHook);
            currentHook = null;
            SwitchState(MinerAIState.Scanning);
        }
    }

    /// <summary>
    /// Same pull-back as Retrieving, entered after a hit. It differs only in the hit sound on entry
    /// and the cooldown on exit, which Idle waits out before scanning again.
    /// </summary>
    void UpdateAttackingState()
    {
        if (currentHook == null)
            return;

        // Starts from the length at the moment of the hit, which may be short of the maximum.
        float moveDistance = hookRetrieveSpeed * Time.deltaTime;
        currentHookLength -= moveDistance;

        Vector3 newPosition = hookAnchorPoint.position + hookDirection * currentHookLength;
        currentHook.transform.position = newPosition;

        if (currentHookLength <= 0.1f)
        {
            Destroy(currentHook);
            currentHook = null;
            SwitchState(MinerAIState.Idle);
        }
    }

    public void HookHitPlayer()
    {
        // Called by HookController; the guard keeps one launch to one hit. A hit during Retrieving
        // also turns into Attacking, so it too ends in the cooldown.
        if (hasHitPlayer)
            return;

        hasHitPlayer = true;

        if (player != null)
        {
            Debug.Log($"对玩家造成 {attackDamage} 点伤害");

            // Damage applies only if the player carries a StaminaSystem; the state change happens
            // either way.
            StaminaSystem staminaSystem = player.GetComponent<StaminaSystem>();
            if (staminaSystem != null)
            {
                staminaSystem.ReduceStamina(attackDamage);
            }
        }

        SwitchState(MinerAIState.Attacking);
    }

    void UpdateCooldown()
    {
        if (!canAttack)
        {
            // Example: attackCooldown 3 keeps canAttack false for about 3 s after the hook
            // returns; the counter is pinned to 0 once it runs out.
            currentCooldown -= Time.deltaTime;
            if (currentCooldown <= 0f)
            {
                canAttack = true;
                currentCooldown = 0f;
            }
        }
    }

    void StartAttackCooldown()
    {
        canAttack = false;
        currentCooldown = attackCooldown;
    }

    void OnDrawGizmosSelected()
    {
        if (hookAnchorPoint == null)
            return;

        // The yellow sphere and cyan rays show scan reach and swing bounds, and the red sphere
        // shows hook reach; while playing and scanning, green shows the current ray.
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(hookAnchorPoint.position, scanRange);

        Vector3 centerDirection = scanCenterDirection.normalized * scanRange;
        Vector3 leftDirection = Quaternion.AngleAxis(-maxSwingAngle, scanPlaneNormal) * centerDirection;
        Vector3 rightDirection = Quaternion.AngleAxis(maxSwingAngle, scanPlaneNormal) * centerDirection;

        Gizmos.color = Color.cyan;
        Gizmos.DrawRay(hookAnchorPoint.position, leftDirection);
        Gizmos.DrawRay(hookAnchorPoint.position, rightDirection);

        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(hookAnchorPoint.position, maxHookLength);

        if (Application.isPlaying && currentState == MinerAIState.Scanning)
        {
            Vector3 currentDirection = Quaternion.AngleAxis(currentSwingAngle, scanPlaneNormal) * scanCenterDirection;
            Gizmos.color = Color.green;
            Gizmos.DrawRay(hookAnchorPoint.position, currentDirection.normalized * scanRange);
        }
    }

    void Reset()
    {
        // On an editor reset, creates an anchor one unit above the object if none is set and
        // restores the scan plane and rope defaults.
        if (hookAnchorPoint == null)
        {
            GameObject anchor = new GameObject("HookAnchor");
            anchor.transform.SetParent(transform);
            anchor.transform.localPosition = new Vector3(0, 1, 0);
            hookAnchorPoint = anchor.transform;
        }

        scanPlaneNormal = Vector3.forward;
        scanCenterDirection = Vector3.right;
        scanPlaneUp = Vector3.up;

        ropeThickness = 0.2f;
    }
}

/// <summary>
/// Lives on each launched hook and forwards the first Player trigger contact to its owning AI.
/// </summary>
public class HookController : MonoBehaviour
{
    private GoldMinerEnemyAI minerAI;
    /// <summary>
    /// Per-hook guard; each launch builds a new hook, so it starts false every shot.
    /// </summary>
    private bool hasHitPlayer = false;
    private bool isInitialized = false;

    public void Initialize(GoldMinerEnemyAI ai)
    {
        if (ai == null)
        {
            Debug.LogError("HookController初始化失败：传入的GoldMinerEnemyAI为null");
            return;
        }

        minerAI = ai;
        isInitialized = true;
        Debug.Log($"钩爪控制器已初始化，所属AI: {ai.gameObject.name}");
    }

    void OnTriggerEnter(Collider other)
    {
        if (!isInitialized)
        {
            Debug.LogWarning("钩爪控制器未初始化，忽略碰撞");
            return;
        }

        if (hasHitPlayer)
            return;

        if (minerAI == null)
        {
            Debug.LogError("minerAI为空引用，钩爪控制器可能未正确初始化");
            isInitialized = false;
            return;
        }

        // Contacts count only while the owner has a hook out; the owner's own guard still limits
        // damage to once per launch.
        if (minerAI.currentState != MinerAIState.Launching && 
            minerAI.currentState != MinerAIState.Retrieving && 
            minerAI.currentState != MinerAIState.Attacking)
            return;

        if (other.CompareTag("Player"))
        {
            hasHitPlayer = true;
            minerAI.HookHitPlayer();
        }
    }

    void OnDestroy()
    {
        minerAI = null;
        isInitialized = false;
    }
}
