using UnityEngine;

namespace Pseudo3DTerrain
{
    /// <summary>
    /// 2.5D角色控制器
    /// Moves the player along X (A/D or the arrow keys, LeftShift runs) and holds the digging and
    /// interacting flags that drive the Animator.
    /// </summary>
    public class CharacterController2D5D : MonoBehaviour
    {
        [Header("Movement Settings")]
        [SerializeField] private float _walkSpeed = 3f;
        [SerializeField] private float _runSpeed = 6f;

        [Header("Ground Check")]
        [SerializeField] private float _groundCheckDistance = 0.2f;
        [SerializeField] private LayerMask _groundLayers = -1;

        private Animator _animator;
        private StaminaSystem _staminaSystem;
        private bool _isMoving;
        private bool _isRunning;
        private bool _isDigging;
        private bool _isInteracting;

        private void Awake()
        {
            _animator = GetComponent<Animator>();
            _staminaSystem = GetComponent<StaminaSystem>();
        }

        private void Update()
        {
            float input = 0f;
            if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow)) input -= 1f;
            if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow)) input += 1f;

            // Moving and running describe this frame only; running needs movement.
            _isMoving = input != 0f;
            _isRunning = _isMoving && Input.GetKey(KeyCode.LeftShift);

            float speed = _isRunning ? _runSpeed : _walkSpeed;
            transform.position += new Vector3(input * speed * Time.deltaTime, 0f, 0f);
        }

        public bool IsMoving() => _isMoving;
        public bool IsRunning() => _isRunning;
        public bool IsDigging() => _isDigging;

        /// <summary>
        /// A short ray down from just above the feet against the ground layers.
        /// </summary>
        public bool IsGrounded()
        {
            return Physics.Raycast(transform.position + Vector3.up * 0.1f, Vector3.down, _groundCheckDistance + 0.1f, _groundLayers);
        }

        /// <summary>
        /// False when there is no StaminaSystem on this object.
        /// </summary>
        public bool IsStaminaExhausted()
        {
            return _staminaSystem != null && _staminaSystem.CurrentStamina <= 0f;
        }

        public void StartDigging()
        {
            _isDigging = true;
            if (_animator != null) _animator.SetBool("IsDigging", true);
        }

        public void StopDigging()
        {
            _isDigging = false;
            if (_animator != null) _animator.SetBool("IsDigging", false);
        }

        public void StartInteraction()
        {
            _isInteracting = true;
            if (_animator != null) _animator.SetBool("IsInteracting", true);
        }

        public void StopInteraction()
        {
            _isInteracting = false;
            if (_animator != null) _animator.SetBool("IsInteracting", false);
        }
    }
}
