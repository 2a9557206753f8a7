/*
 * Keeps a world-space UI element attached to a target Transform with an offset, turned to match
 * the camera. Scaling by the camera's distance and clamping inside the screen edges are optional.
 * Awake caches the main camera and makes sure a CanvasGroup exists, and Start snaps into place and
 * applies the current visibility. Update then runs position, rotation, scale and screen clamping
 * in that order, but only while a target is set and the element is visible. Visibility is switched
 * through the CanvasGroup's alpha, interactable and raycast flags.
 */
using UnityEngine;

namespace Pseudo3DTerrain
{
    public class UIFollower : MonoBehaviour {
        [Header("跟随设置")]
        [SerializeField] private Transform _target;
        [SerializeField] private Vector3 _offset = new Vector3(0, 2f, 0);
        [SerializeField] private bool _followPosition = true;
        [SerializeField] private bool _followRotation = true;
        [SerializeField] private bool _smoothFollow = true;
        /// <summary>
        /// Multiplied by Time.deltaTime to form the Lerp factor: at 60 fps and a speed of 10, this
        /// moves about one sixth of the remaining gap per frame.
        /// </summary>
        [SerializeField] private float _smoothSpeed = 10f;
        
        [Header("显示控制")]
        [SerializeField] private bool _autoShowByDistance = false;
        [SerializeField] private float _showDistance = 15f;
        [SerializeField] private float _hideDistance = 20f;
        
        [Header("屏幕边缘限制")]
        [SerializeField] private bool _clampToScreen = false;
        /// <summary>
        /// Pixels kept clear on each side; at 1920x1080 with the default 50, the element stays
        /// within x 50..1870 and y 50..1030.
        /// </summary>
        [SerializeField] private Vector2 _screenPadding = new Vector2(50f, 50f);
        
        [Header("距离控制")]
        [SerializeField] private bool _scaleByDistance = false;
        [SerializeField] private float _minScale = 0.5f;
        [SerializeField] private float _maxScale = 1f;
        [SerializeField] private float _minDistance = 1f;
        [SerializeField] private float _maxDistance = 10f;
        
        /// <summary>
        /// Awake adds one if the object has none; a newly added group starts transparent and
        /// ignores input.
        /// </summary>
        private CanvasGroup _canvasGroup;
        private Camera _mainCamera;
        private Vector3 _targetPosition;
        private bool _isVisible = false;
        private float _currentAlpha = 0f;
        
        // 属性
        public Transform Target
        {
            get => _target;
            set => _target = value;
        }
        
        public Vector3 Offset
        {
            get => _offset;
            set => _offset = value;
        }
        
        public bool IsVisible => _isVisible;
        
        private void Awake()
        {
            // Camera.main is read once here, so a camera swapped in later is not picked up, and a
            // null result disables rotation, scaling and clamping.
            _mainCamera = Camera.main;
            _canvasGroup = GetComponent<CanvasGroup>();
            
            if (_canvasGroup == null)
            {
                _canvasGroup = gameObject.AddComponent<CanvasGroup>();
                _canvasGroup.alpha = 0f;
                _canvasGroup.interactable = false;
                _canvasGroup.blocksRaycasts = false;
            }
        }
        
        private void Start()
        {
            // 立即更新位置
            UpdatePositionImmediate();
            
            if (_canvasGroup != null)
            {
                // The state in _isVisible is applied even on an existing CanvasGroup, so it starts
                // hidden unless SetVisibility(true) was already called before Start.
                _canvasGroup.alpha = _isVisible ? 1f : 0f;
                _canvasGroup.interactable = _isVisible;
                _canvasGroup.blocksRaycasts = _isVisible;
            }
            else
            {
                // 如果没有CanvasGroup，直接设置激活状态
                gameObject.SetActive(_isVisible);
            }
        }
        
        private void Update()
        {
            // Nothing runs while hidden, so after SetVisibility(true) with smooth follow on, the
            // element glides from wherever it was last left rather than snapping.
            if (_target == null) return;
            
            // 更新显示状态
            if (!_isVisible) return;
            
            // 更新位置
            if (_followPosition)
            {
                UpdatePosition();
            }
            
            // 更新旋转
            if (_followRotation)
            {
                UpdateRotation();
            }
            
            // 根据距离缩放
            if (_scaleByDistance)
            {
                UpdateScale();
            }
            
            // 屏幕边缘限制
            if (_clampToScreen)
            {
                // Clamping runs last so it corrects this frame's smoothed position; the next Lerp
                // starts from the clamped spot.
                ClampToScreen();
            }
        }
        
        /// <summary>
        /// 立即更新位置，不使用平滑
        /// </summary>
        public void UpdatePositionImmediate()
        {
            if (_target == null) return;
            
            _targetPosition = _target.position + _offset;
            transform.position = _targetPosition;
        }
        
        /// <summary>
        /// 更新位置
        /// </summary>
        private void UpdatePosition()
        {
            if (_target == null) return;
            
            _targetPosition = _target.position + _offset;
            
            if (_smoothFollow)
            {
                // Vector3.Lerp clamps its factor to 1, so if deltaTime times _smoothSpeed reaches
                // 1 on a long frame, the element lands exactly on the target.
                transform.position = Vector3.Lerp(transform.position, _targetPosition, Time.deltaTime * _smoothSpeed);
            }
            else
            {
                transform.position = _targetPosition;
            }
        }
        
        /// <summary>
        /// 更新旋转，让UI始终面向相机
        /// </summary>
        private void UpdateRotation()
        {
            if (_mainCamera == null) return;
            
            // Looks along the camera's forward axis using the camera's up, so the element lies
            // parallel to the view plane instead of turning toward the camera's position.
            transform.LookAt(transform.position + _mainCamera.transform.rotation * Vector3.forward,
                            _mainCamera.transform.rotation * Vector3.up);
        }
        
        /// <summary>
        /// 根据距离更新缩放
        /// </summary>
        private void UpdateScale()
        {
            if (_mainCamera == null || _target == null) return;
            
            // Distance is measured to the target, not to this element.
            float distance = Vector3.Distance(_mainCamera.transform.position, _target.position);
            distance = Mathf.Clamp(distance, _minDistance, _maxDistance);
            
            // 计算距离比例
            float distanceRatio = Mathf.InverseLerp(_minDistance, _maxDistance, distance);
            // Near maps to _maxScale and far to _minScale: with the defaults 1..10 and 1..0.5, a
            // distance of 5.5 gives a ratio of 0.5 and a scale of 0.75, and anything nearer than 1
            // or beyond 10 uses the end values.
            float scale = Mathf.Lerp(_maxScale, _minScale, distanceRatio);
            
            transform.localScale = Vector3.one * scale;
        }
        
        /// <summary>
        /// 限制在屏幕内
        /// </summary>
        private void ClampToScreen()
        {
            if (_mainCamera == null) return;
            
            Vector3 screenPoint = _mainCamera.WorldToScreenPoint(transform.position);
            
            // 限制在屏幕内，保留边距
            screenPoint.x = Mathf.Clamp(screenPoint.x, _screenPadding.x, Screen.width - _screenPadding.x);
            screenPoint.y = Mathf.Clamp(screenPoint.y, _screenPadding.y, Screen.height - _screenPadding.y);
            
            // The clamped screen point is turned back into a world position on a plane facing the
            // camera through _targetPosition, which keeps the element at its target's depth; if
            // the ray misses the plane, the position is left unchanged.
            Ray ray = _mainCamera.ScreenPointToRay(screenPoint);
            Plane plane = new Plane(_mainCamera.transform.forward, _targetPosition);
            
            if (plane.Raycast(ray, out float distance))
            {
                transform.position = ray.GetPoint(distance);
            }
        }
        
        /// <summary>
        /// 设置显示状态
        /// </summary>
        public void SetVisibility(bool visible)
        {
            if (_isVisible == visible) return;
            
            _isVisible = visible;
            
            if (_canvasGroup != null)
            {
                _canvasGroup.alpha = visible ? 1f : 0f;
                _canvasGroup.interactable = visible;
                _canvasGroup.blocksRaycasts = visible;
            }
            else
            {
                // 如果没有CanvasGroup，直接设置GameObject激活状态
                gameObject.SetActive(visible);
            }
        }
        
        /// <summary>
        /// 设置跟随目标
        /// </summary>
        public void SetTarget(Transform target, Vector3 offset)
        {
            _target = target;
            _offset = offset;
            
            // 立即更新位置
            if (_target != null)
            {
                UpdatePositionImmediate();
            }
        }
        
        /// <summary>
        /// 检查是否正在跟随
        /// </summary>
        public bool IsFollowing()
        {
            return _target != null && _isVisible;
        }
    }
}
