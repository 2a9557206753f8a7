/*
 * Moves and tilts a camera to follow a player, once per Update. Each frame runs the cooldown
 * first, then the pitch toggle that rebuilds the rotation and the rotated offset, then the zone
 * lookup on the player's x. CalculateCameraPosition then combines the player position, cursor
 * lean, offsets and any fixed axes into _targetPosition. The transform eases toward that target
 * with SmoothDamp and can be clamped to bounds. The rotation step reads the zone rotation offset
 * left by the previous frame, since zones are evaluated after it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pseudo3DTerrain
{
    public class SmoothCameraFollow : MonoBehaviour
    {
        [Header("Camera Settings")]
        [SerializeField] private Transform _playerTransform;
        /// <summary>
        /// The target's z is set to this value plus any zone z offset rather than taken from the
        /// player, so the camera keeps its depth whatever the pitch.
        /// </summary>
        [SerializeField] private float _cameraZPosition = -10f;
        [SerializeField] private float _smoothTime = 0.2f;
        /// <summary>
        /// Length of the rotated offset vector; with pitch 0 and yaw 180 the default 10 becomes (0,
        /// 0, 10).
        /// </summary>
        [SerializeField] private float _cameraDistance = 10f;

        [Header("Rotation Settings")]
        [SerializeField] private float _rotationTriggerY;
        [SerializeField] private float _targetXRotation = 20f;
        [SerializeField] private float _rotationSmoothTime = 0.5f;
        /// <summary>
        /// Seconds during which the pitch state cannot switch again, so a player hovering at the
        /// trigger height does not make the camera flip back and forth.
        /// </summary>
        [SerializeField] private float _rotationCooldown = 2f;

        [Header("Cursor Offset Settings")]
        [SerializeField] private float _maxOffsetDistance = 3f;
        [SerializeField] private float _offsetFactor = 0.5f;
        [SerializeField] private bool _enableCursorOffset = true;

        [Header("特殊条件控制配置")]
        [SerializeField] private List<SpecialConditionConfig> _specialConditionConfigs = new List<SpecialConditionConfig>();
        [SerializeField] private bool _enableSpecialConditions = true;

        [Header("Camera Bounds")]
        [SerializeField] private bool _useCameraBounds = false;
        [SerializeField] private Vector2 _minBounds = new Vector2(-10, -10);
        [SerializeField] private Vector2 _maxBounds = new Vector2(10, 10);

        [Header("References")]
        [SerializeField] private Camera _mainCamera;

        /// <summary>
        /// SmoothDamp velocity, carried from frame to frame.
        /// </summary>
        private Vector3 _velocity = Vector3.zero;
        /// <summary>
        /// Last cursor lean, kept for the gizmos and the CurrentOffset property.
        /// </summary>
        private Vector3 _currentOffset = Vector3.zero;
        private Vector3 _targetPosition;
        /// <summary>
        /// Target from the end of the previous Update; the fixed-axis blend lerps from it.
        /// </summary>
        private Vector3 _prevTargetPosition;
        private Vector3 _specialConditionPositionOffset = Vector3.zero;
        private Vector3 _specialConditionRotationOffset = Vector3.zero;
        private bool _specialConditionCursorOffsetEnabled = true;

        private float _currentXRotation = 0f;
        private float _rotationVelocity = 0f;
        private bool _isRotated = false;
        private float _cooldownTimer = 0f;
        private bool _canRotate = true;
        /// <summary>
        /// rotation * (0, 0, -_cameraDistance), rebuilt on every HandleCameraRotation.
        /// </summary>
        private Vector3 _cameraOffset = Vector3.zero;

        private bool _isUsingFixedPositionX = false;
        private bool _isUsingFixedPositionY = false;
        /// <summary>
        /// The active zone's fixedPosition plus its weighted positionOffsetMax.
        /// </summary>
        private Vector3 _finalFixedPosition = Vector3.zero;
        private float _fixedPositionWeight = 0f;
        private SpecialConditionConfig _currentActiveConfig = null;

        private void Start()
        {
            if (_mainCamera == null)
            {
                _mainCamera = Camera.main;
            }

            if (_mainCamera == null)
            {
                _mainCamera = GetComponent<Camera>();
            }

            // Places the camera at once so the first frame does not ease in from elsewhere; this
            // offset equals what HandleCameraRotation computes at pitch 0 and yaw 180.
            if (_playerTransform != null)
            {
                _cameraOffset = new Vector3(0, 0, _cameraDistance);
                _targetPosition = _playerTransform.position + _cameraOffset;
                transform.position = _targetPosition;
                transform.rotation = Quaternion.identity;
                _prevTargetPosition = _targetPosition;
            }

            // With a player set this reads 0, because the rotation was just reset to identity.
            _currentXRotation = transform.eulerAngles.x;
        }

        void Update()
        {
            if (_playerTransform == null) return;

            // Order matters: the cooldown sets _canRotate before the toggle reads it, and the
            // rotation must be rebuilt before CalculateCameraPosition uses _cameraOffset.
            UpdateCooldown();
            HandleCameraRotation();
            HandleSpecialConditions();

            Vector3 playerTargetPos = _playerTransform.position;

            // A zone can turn the cursor lean off even when it is enabled for the camera as a
            // whole.
            bool useCursorOffset = _enableCursorOffset && _specialConditionCursorOffsetEnabled;
            Vector3 cursorOffset = Vector3.zero;

            if (useCursorOffset)
            {
                cursorOffset = CalculateCursorOffset();
                playerTargetPos += cursorOffset;
            }

            CalculateCameraPosition(playerTargetPos, cursorOffset);

            // Clamping happens after easing, so SmoothDamp keeps steering toward the unclamped
            // target while the bounds hold the actual position.
            transform.position = Vector3.SmoothDamp(transform.position, _targetPosition, ref _velocity, _smoothTime);

            if (_useCameraBounds)
            {
                transform.position = ClampCameraPosition(transform.position);
            }

            _prevTargetPosition = _targetPosition;
        }

        private void HandleSpecialConditions()
        {
            if (!_enableSpecialConditions || _specialConditionConfigs.Count == 0 || _playerTransform == null)
            {
                _specialConditionPositionOffset = Vector3.zero;
                _specialConditionRotationOffset = Vector3.zero;
                _specialConditionCursorOffsetEnabled = true;
                _isUsingFixedPositionX = false;
                _isUsingFixedPositionY = false;
                _fixedPositionWeight = 0f;
                _currentActiveConfig = null;
                return;
            }

            // All zone state is cleared every frame and rebuilt from scratch, so leaving a zone
            // drops its effects in the same frame.
            float playerX = _playerTransform.position.x;
            _specialConditionPositionOffset = Vector3.zero;
            _specialConditionRotationOffset = Vector3.zero;
            _specialConditionCursorOffsetEnabled = true;
            _isUsingFixedPositionX = false;
            _isUsingFixedPositionY = false;
            _finalFixedPosition = Vector3.zero;
            _fixedPositionWeight = 0f;
            _currentActiveConfig = null;

            // Every config's flags are cleared first, so only the zone matched below reports
            // isActive.
            foreach (var c in _specialConditionConfigs)
            {
                c.isActive = false;
                c.currentWeight = 0f;
            }

            // Ranges include both ends, and because of the break the first matching config wins,
            // so overlapping zones follow list order.
            foreach (var config in _specialConditionConfigs)
            {
                if (playerX >= config.xmin && playerX <= config.xmax)
                {
                    config.isActive = true;
                    _currentActiveConfig = config;

                    float weight = CalculateWeight(playerX, config);
                    config.currentWeight = weight;

                    // The weight is 0 at the very edges of a zone, so fixed axes are released
                    // there even though the player is inside the range.
                    _isUsingFixedPositionX = config.useFixedPositionX && weight > 0f;
                    _isUsingFixedPositionY = config.useFixedPositionY && weight > 0f;
                    _fixedPositionWeight = weight;

                    if (_isUsingFixedPositionX || _isUsingFixedPositionY)
                    {
                        Vector3 baseFixedPos = config.fixedPosition;
                        Vector3 offsetPos = config.positionOffsetMax * weight;
                        _finalFixedPosition = baseFixedPos + offsetPos;
                    }

                    Vector3 finalPositionOffset = config.positionOffsetMax * weight;

                    // Turns the offset with the camera's pitch and yaw 180: at pitch 0 an offset
                    // of (1, 0, 0) becomes (-1, 0, 0), and z flips sign the same way.
                    if (config.applyPreviousRotation && !_isUsingFixedPositionX && !_isUsingFixedPositionY)
                    {
                        finalPositionOffset = Quaternion.Euler(_currentXRotation, 180f, 0f) * finalPositionOffset;
                    }

                    _specialConditionPositionOffset = finalPositionOffset;
                    _specialConditionRotationOffset = config.rotationOffsetMax * weight;
                    _specialConditionCursorOffsetEnabled = config.enableCursorOffset;
                    break;
                }
            }
        }

        /// <summary>
        /// Ramps from 0 to 1 over transitionDistance inside each end of the range. With xmin 0,
        /// xmax 10 and transition 2, x 1 gives 0.5, x 5 gives 1 and x 9.5 gives 0.25. A transition
        /// of 8 over a range of 10 is capped to 5, so the weight reaches 1 only at x 5. A
        /// transition of 0 or less gives 1 across the whole range.
        /// </summary>
        private float CalculateWeight(float playerX, SpecialConditionConfig config)
        {
            float xRange = config.xmax - config.xmin;
            float transitionDistance = Mathf.Min(config.transitionDistance, xRange * 0.5f);

            if (transitionDistance <= 0)
                return 1f;

            if (playerX < config.xmin + transitionDistance)
            {
                return (playerX - config.xmin) / transitionDistance;
            }
            else if (playerX > config.xmax - transitionDistance)
            {
                return (config.xmax - playerX) / transitionDistance;
            }
            else
            {
                return 1f;
            }
        }

        /// <summary>
        /// Rotation stays blocked on every frame that starts with the timer positive, including the
        /// frame it reaches zero, and unlocks on the frame after.
        /// </summary>
        private void UpdateCooldown()
        {
            if (_cooldownTimer > 0)
            {
                _cooldownTimer -= Time.deltaTime;
                _canRotate = false;
            }
            else
            {
                _canRotate = true;
            }
        }

        private void HandleCameraRotation()
        {
            // The toggle fires only when the cooldown allows it and the wanted state differs;
            // starting the cooldown then holds the new state for _rotationCooldown seconds.
            bool shouldRotate = _playerTransform.position.y > _rotationTriggerY;

            if (_canRotate && shouldRotate != _isRotated)
            {
                _isRotated = shouldRotate;
                _cooldownTimer = _rotationCooldown;
                _canRotate = false;
            }

            float targetAngle = _isRotated ? _targetXRotation : 0f;
            // SmoothDampAngle handles wrap-around, so easing between 350 and 10 degrees takes the
            // short way.
            _currentXRotation = Mathf.SmoothDampAngle(
                _currentXRotation,
                targetAngle,
                ref _rotationVelocity,
                _rotationSmoothTime
            );

            // Yaw 180 makes the camera face -z, and the zone rotation offset adds to pitch, yaw
            // and roll. With pitch 20 and distance 10 the offset is about (0, 3.42, 9.40), putting
            // the camera about 3.42 above the player; its z is replaced later.
            Quaternion rotation = Quaternion.Euler(
                _currentXRotation + _specialConditionRotationOffset.x,
                180f + _specialConditionRotationOffset.y,
                _specialConditionRotationOffset.z
            );
            _cameraOffset = rotation * new Vector3(0, 0, -_cameraDistance);
            transform.rotation = rotation;
        }

        private void CalculateCameraPosition(Vector3 playerTargetPos, Vector3 cursorOffset)
        {
            // Without fixed axes the target is player plus cursor lean plus rotated offset plus
            // zone offset, with z replaced by the configured depth.
            if (!_isUsingFixedPositionX && !_isUsingFixedPositionY)
            {
                _targetPosition = playerTargetPos + _cameraOffset + _specialConditionPositionOffset;
                _targetPosition.z = _cameraZPosition + _specialConditionPositionOffset.z;
                return;
            }

            // From the player itself: playerTargetPos already holds the cursor lean, which is added
            // once below.
            Vector3 basePosition = _playerTransform.position;

            if (_isUsingFixedPositionX)
            {
                basePosition.x = _finalFixedPosition.x;
            }
            if (_isUsingFixedPositionY)
            {
                basePosition.y = _finalFixedPosition.y;
            }

            // The rotated camera offset goes in before the lerps, which then start from last
            // frame's target that already holds it; its z is replaced by the depth below.
            Vector3 calculatedPosition = basePosition + cursorOffset + _cameraOffset;

            // A fixed axis already holds the zone offset inside _finalFixedPosition, so the offset
            // is added only on free axes.
            if (!_isUsingFixedPositionX)
            {
                calculatedPosition.x += _specialConditionPositionOffset.x;
            }
            if (!_isUsingFixedPositionY)
            {
                calculatedPosition.y += _specialConditionPositionOffset.y;
            }

            calculatedPosition.z = _cameraZPosition + _specialConditionPositionOffset.z;

            _targetPosition = _prevTargetPosition;

            // Each frame a fixed axis covers a fraction of the remaining gap from last frame's
            // target equal to the weight: at weight 0.5 a gap of 8 becomes 4, then 2; at weight 1
            // it snaps.
            if (_isUsingFixedPositionX)
            {
                _targetPosition.x = Mathf.Lerp(_prevTargetPosition.x, calculatedPosition.x, _fixedPositionWeight);
            }
            else
            {
                _targetPosition.x = calculatedPosition.x;
            }

            if (_isUsingFixedPositionY)
            {
                _targetPosition.y = Mathf.Lerp(_prevTargetPosition.y, calculatedPosition.y, _fixedPositionWeight);
            }
            else
            {
                _targetPosition.y = calculatedPosition.y;
            }

            // Depth follows the same blend, except that weight 0 is treated as 1 so the depth is
            // set directly.
            _targetPosition.z = Mathf.Lerp(_prevTargetPosition.z, calculatedPosition.z, _fixedPositionWeight > 0 ? _fixedPositionWeight : 1f);
        }

        /// <summary>
        /// With max 3 and factor 0.5, a cursor 2 units from the player leans the camera 1 unit
        /// toward it, and a cursor 5 units away leans it 3.
        /// </summary>
        private Vector3 CalculateCursorOffset()
        {
            Vector3 cursorWorldPos = GetCursorWorldPosition();
            Vector2 offsetDirection = new Vector2(
                cursorWorldPos.x - _playerTransform.position.x,
                cursorWorldPos.y - _playerTransform.position.y
            );

            float directionMagnitude = offsetDirection.magnitude;
            float effectiveOffsetDistance;

            if (directionMagnitude > _maxOffsetDistance)
            {
                effectiveOffsetDistance = _maxOffsetDistance;
            }
            else
            {
                effectiveOffsetDistance = directionMagnitude * _offsetFactor;
            }

            Vector2 offset;
            // Below 0.01 units the direction is too short to normalise, so no lean is applied.
            if (directionMagnitude > 0.01f)
            {
                offset = offsetDirection.normalized * effectiveOffsetDistance;
            }
            else
            {
                offset = Vector2.zero;
            }

            _currentOffset = new Vector3(offset.x, offset.y, 0);

            return _currentOffset;
        }

        private Vector3 GetCursorWorldPosition()
        {
            // A plane with normal +z through the player's depth; the cursor ray is intersected with
            // it to find a world point.
            Plane movementPlane = new Plane(Vector3.forward, _playerTransform.position);
            // Plane.Raycast returns false when the ray runs parallel to the plane or meets it
            // behind the camera; the fallback point 10 units to the player's right then leans the
            // camera right.
            Ray ray = _mainCamera.ScreenPointToRay(Input.mousePosition);

            float distance;
            if (movementPlane.Raycast(ray, out distance))
            {
                return ray.GetPoint(distance);
            }

            return _playerTransform.position + Vector3.right * 10;
        }

        /// <summary>
        /// Only an orthographic camera's half extents are subtracted; for a perspective camera they
        /// stay 0 and only its centre is kept inside. With orthographicSize 5, aspect 2 and bounds
        /// x from -20 to 20, the centre's x is held between -10 and 10.
        /// </summary>
        private Vector3 ClampCameraPosition(Vector3 position)
        {
            float cameraHalfHeight = 0f;
            float cameraHalfWidth = 0f;

            if (_mainCamera != null && _mainCamera.orthographic)
            {
                cameraHalfHeight = _mainCamera.orthographicSize;
                cameraHalfWidth = cameraHalfHeight * _mainCamera.aspect;
            }

            float clampedX = Mathf.Clamp(position.x, _minBounds.x + cameraHalfWidth, _maxBounds.x - cameraHalfWidth);
            float clampedY = Mathf.Clamp(position.y, _minBounds.y + cameraHalfHeight, _maxBounds.y - cameraHalfHeight);

            return new Vector3(clampedX, clampedY, position.z);
        }

        /// <summary>
        /// A negative maximum is raised to 0, and the factor is kept between 0 and 1.
        /// </summary>
        public void SetOffsetSettings(float maxOffset, float factor)
        {
            _maxOffsetDistance = Mathf.Max(0f, maxOffset);
            _offsetFactor = Mathf.Clamp01(factor);
        }

        public void EnableCursorOffset(bool enable)
        {
            _enableCursorOffset = enable;
        }

        /// <summary>
        /// Setting bounds also turns clamping on; ClearCameraBounds turns it off but keeps the
        /// values.
        /// </summary>
        public void SetCameraBounds(Vector2 min, Vector2 max)
        {
            _minBounds = min;
            _maxBounds = max;
            _useCameraBounds = true;
        }

        public void ClearCameraBounds()
        {
            _useCameraBounds = false;
        }

        public void SetRotationSettings(float triggerY, float targetRotation, float smoothTime, float cooldown)
        {
            _rotationTriggerY = triggerY;
            _targetXRotation = targetRotation;
            // Smooth time is floored at 0.1 seconds and the cooldown at 0.
            _rotationSmoothTime = Mathf.Max(0.1f, smoothTime);
            _rotationCooldown = Mathf.Max(0f, cooldown);
        }

        public void SetCameraDistance(float distance)
        {
            _cameraDistance = Mathf.Max(0.1f, distance);
        }

        /// <summary>
        /// Resets the pitch state and lifts the cooldown; the next Update rebuilds the rotation and
        /// offset from these values, with yaw 180 and the zone rotation offset applied again.
        /// </summary>
        public void ForceResetRotation()
        {
            _isRotated = false;
            _currentXRotation = 0f;
            _cooldownTimer = 0f;
            _canRotate = true;
            _cameraOffset = new Vector3(0, 0, -_cameraDistance);
            transform.rotation = Quaternion.identity;
        }

        public void AddSpecialConditionConfig(SpecialConditionConfig config)
        {
            _specialConditionConfigs.Add(config);
        }

        /// <summary>
        /// Out-of-range indices are ignored.
        /// </summary>
        public void RemoveSpecialConditionConfig(int index)
        {
            if (index >= 0 && index < _specialConditionConfigs.Count)
            {
                _specialConditionConfigs.RemoveAt(index);
            }
        }

        public void ClearSpecialConditionConfigs()
        {
            _specialConditionConfigs.Clear();
        }

        public void EnableSpecialConditions(bool enable)
        {
            _enableSpecialConditions = enable;
        }

        /// <summary>
        /// Returns the live list, so changes made through it affect the camera directly.
        /// </summary>
        public List<SpecialConditionConfig> GetSpecialConditionConfigs()
        {
            return _specialConditionConfigs;
        }

        public SpecialConditionConfig GetCurrentActiveConfig()
        {
            return _currentActiveConfig;
        }

        /// <summary>
        /// Runtime values are drawn only in play mode, because only Update sets them; zone boxes
        /// sit at the player's height since zones test only x.
        /// </summary>
        void OnDrawGizmosSelected()
        {
            if (_playerTransform == null) return;

            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(_playerTransform.position, 0.5f);

            Gizmos.color = Color.yellow;
            Vector3 triggerLineStart = new Vector3(_playerTransform.position.x - 10, _rotationTriggerY, 0);
            Vector3 triggerLineEnd = new Vector3(_playerTransform.position.x + 10, _rotationTriggerY, 0);
            Gizmos.DrawLine(triggerLineStart, triggerLineEnd);
            Gizmos.DrawWireSphere(new Vector3(_playerTransform.position.x, _rotationTriggerY, 0), 0.3f);

            if (_enableSpecialConditions && _specialConditionConfigs != null)
            {
                foreach (var config in _specialConditionConfigs)
                {
                    Gizmos.color = config.isActive ? new Color(0f, 1f, 0f, 0.2f) : new Color(1f, 0f, 0f, 0.1f);
                    Vector3 boundsCenter = new Vector3((config.xmin + config.xmax) * 0.5f, _playerTransform.position.y, 0);
                    Vector3 boundsSize = new Vector3(config.xmax - config.xmin, 2f, 0.1f);
                    Gizmos.DrawCube(boundsCenter, boundsSize);

                    Gizmos.color = config.isActive ? new Color(0f, 0.5f, 1f, 0.3f) : new Color(0.5f, 0.5f, 0.5f, 0.1f);
                    // Capped the same way as in CalculateWeight, so the drawn ramps match the
                    // weights in use.
                    float transitionDist = Mathf.Min(config.transitionDistance, (config.xmax - config.xmin) * 0.5f);

                    Vector3 leftTransitionCenter = new Vector3(config.xmin + transitionDist * 0.5f, _playerTransform.position.y, 0);
                    Vector3 leftTransitionSize = new Vector3(transitionDist, 1f, 0.1f);
                    Gizmos.DrawCube(leftTransitionCenter, leftTransitionSize);

                    Vector3 rightTransitionCenter = new Vector3(config.xmax - transitionDist * 0.5f, _playerTransform.position.y, 0);
                    Vector3 rightTransitionSize = new Vector3(transitionDist, 1f, 0.1f);
                    Gizmos.DrawCube(rightTransitionCenter, rightTransitionSize);

                    if (config.useFixedPositionX || config.useFixedPositionY)
                    {
                        Gizmos.color = config.isActive ? Color.magenta : Color.gray;
                        Gizmos.DrawWireSphere(config.fixedPosition, 0.5f);
                        if (config.useFixedPositionX && config.useFixedPositionY)
                        {
                            Gizmos.DrawCube(config.fixedPosition, new Vector3(0.2f, 0.2f, 0.2f));
                        }
                        else if (config.useFixedPositionX)
                        {
                            Gizmos.DrawLine(config.fixedPosition + Vector3.up * 0.3f, config.fixedPosition + Vector3.down * 0.3f);
                            Gizmos.DrawWireSphere(config.fixedPosition, 0.3f);
                        }
                        else if (config.useFixedPositionY)
                        {
                            Gizmos.DrawLine(config.fixedPosition + Vector3.left * 0.3f, config.fixedPosition + Vector3.right * 0.3f);
                            Gizmos.DrawWireSphere(config.fixedPosition, 0.3f);
                        }
                    }
                }
            }

            if (Application.isPlaying)
            {
                Gizmos.color = Color.magenta;
                // Shows the rotated camera offset starting from the leaned player point, before
                // the depth is replaced.
                Gizmos.DrawLine(_playerTransform.position + _currentOffset, _playerTransform.position + _currentOffset + _cameraOffset);
                Gizmos.DrawWireSphere(_playerTransform.position + _currentOffset + _cameraOffset, 0.3f);
            }

            if (_enableCursorOffset)
            {
                Gizmos.color = new Color(1f, 0.5f, 0f, 0.3f);
                Gizmos.DrawWireSphere(_playerTransform.position, _maxOffsetDistance);
            }

            if (_useCameraBounds)
            {
                Gizmos.color = Color.red;
                Vector3 center = new Vector3((_minBounds.x + _maxBounds.x) * 0.5f, (_minBounds.y + _maxBounds.y) * 0.5f, transform.position.z);
                Vector3 size = new Vector3(_maxBounds.x - _minBounds.x, _maxBounds.y - _minBounds.y, 0.1f);
                Gizmos.DrawWireCube(center, size);
            }

            if (Application.isPlaying)
            {
                Gizmos.color = Color.cyan;
                Gizmos.DrawLine(_playerTransform.position, _playerTransform.position + _currentOffset);
                Gizmos.DrawWireSphere(_playerTransform.position + _currentOffset, 0.3f);
            }

            if (Application.isPlaying && _enableSpecialConditions)
            {
                Gizmos.color = Color.blue;
                Gizmos.DrawLine(_playerTransform.position + _cameraOffset, _playerTransform.position + _cameraOffset + _specialConditionPositionOffset);
                Gizmos.DrawWireSphere(_playerTransform.position + _cameraOffset + _specialConditionPositionOffset, 0.25f);

                if (_isUsingFixedPositionX || _isUsingFixedPositionY)
                {
                    Gizmos.color = Color.yellow;
                    // Yellow runs from last frame's target to the fixed point; the red and green
                    // lines show its x and y legs.
                    Gizmos.DrawLine(_prevTargetPosition, _finalFixedPosition);
                    if (_isUsingFixedPositionX)
                    {
                        Gizmos.color = Color.red;
                        Gizmos.DrawLine(new Vector3(_prevTargetPosition.x, _finalFixedPosition.y, 0), new Vector3(_finalFixedPosition.x, _finalFixedPosition.y, 0));
                    }
                    if (_isUsingFixedPositionY)
                    {
                        Gizmos.color = Color.green;
                        Gizmos.DrawLine(new Vector3(_finalFixedPosition.x, _prevTargetPosition.y, 0), new Vector3(_finalFixedPosition.x, _finalFixedPosition.y, 0));
                    }
                    Gizmos.color = Color.magenta;
                    Gizmos.DrawWireSphere(_finalFixedPosition, 0.3f);
                    Gizmos.color = Color.white;
                    Gizmos.DrawWireSphere(_targetPosition, 0.25f);
                }
            }
        }

        public Vector3 CurrentOffset => _currentOffset;
        /// <summary>
        /// The same test Update uses to decide whether to lean.
        /// </summary>
        public bool IsCursorOffsetEnabled => _enableCursorOffset && _specialConditionCursorOffsetEnabled;
        public float SmoothTime => _smoothTime;
        public float CurrentXRotation => _currentXRotation;
        public bool IsRotated => _isRotated;
        /// <summary>
        /// The timer can end slightly below zero after its last decrement, so the value is clamped
        /// here.
        /// </summary>
        public float CooldownRemaining => Mathf.Max(0f, _cooldownTimer);
        public bool CanRotate => _canRotate;
        public Vector3 CameraOffset => _cameraOffset;
        public Vector3 SpecialConditionPositionOffset => _specialConditionPositionOffset;
        public Vector3 SpecialConditionRotationOffset => _specialConditionRotationOffset;
        public bool IsUsingFixedPositionX => _isUsingFixedPositionX;
        public bool IsUsingFixedPositionY => _isUsingFixedPositionY;
        public Vector3 FinalFixedPosition => _finalFixedPosition;
        public float FixedPositionWeight => _fixedPositionWeight;
        public SpecialConditionConfig CurrentActiveConfig => _currentActiveConfig;
    }
}
