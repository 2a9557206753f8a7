/*
 * Shows a radial fill over a point in the world while something is being dug. ShowProgress pins
 * the circle to a world position and hides the system cursor. Update then re-projects that point
 * to the screen each frame, and UpdateProgress drives the fill. HideProgress hides the circle,
 * restores the cursor and resets the fill to zero. SetTargetPosition moves the anchor without
 * changing visibility.
 */
using UnityChan;
using TMPro;
using UnityEngine;
using zFrame.Event;

namespace Pseudo3DTerrain
{
    public class DigProgressUI : MonoBehaviour {
        [Header("UI References")]
        [SerializeField] private UnityEngine.UI.Image _progressCircle;
        [SerializeField] private Canvas _canvas;
        [SerializeField] private Camera _mainCamera;
        
        [Header("Settings")]
        [SerializeField] private float _followOffsetY = 1f;
        
        private Vector3 _targetWorldPosition;
        /// <summary>
        /// Gates Update: ShowProgress sets it and HideProgress clears it, so the circle follows its
        /// target only between those calls.
        /// </summary>
        private bool _isActive;
        private float _currentProgress;
        
        private void Start() {
            // Starts hidden, which also makes the cursor visible and empties the fill.
            HideProgress();
        }
        
        private void Update() {
            if (!_isActive) return;
            
            UpdatePosition();
        }

        /// <summary>
        /// 显示挖掘进度
        /// </summary>
        public void ShowProgress(Vector3 worldPosition) {
            _targetWorldPosition = worldPosition;
            _isActive = true;
            _progressCircle.gameObject.SetActive(true);
            Cursor.visible = false;
            
            UpdatePosition();
        }
        
        /// <summary>
        /// 隐藏挖掘进度
        /// </summary>
        public void HideProgress() {
            _isActive = false;
            _progressCircle.gameObject.SetActive(false);
            Cursor.visible = true;
            _currentProgress = 0f;
            UpdateProgressVisual();
        }
        
        /// <summary>
        /// 更新进度
        /// </summary>
        public void UpdateProgress(float progress) {
            // Fill is kept in 0..1: 1.3 becomes 1 and -0.2 becomes 0.
            _currentProgress = Mathf.Clamp01(progress);
            UpdateProgressVisual();
        }
        
        /// <summary>
        /// 更新UI位置
        /// </summary>
        private void UpdatePosition() {
            // The offset is added after projection, so _followOffsetY is in screen pixels, not
            // world units; with the default 1 the circle sits one pixel above the point.
            if (_mainCamera == null || _progressCircle == null) return;
            
            // 将3D世界坐标转换为屏幕坐标
            Vector3 screenPosition = _mainCamera.WorldToScreenPoint(_targetWorldPosition);
            
            // 添加Y轴偏移，让UI显示在目标上方
            screenPosition.y += _followOffsetY;
            
            // 限制在屏幕范围内
            screenPosition.x = Mathf.Clamp(screenPosition.x, 0, Screen.width);
            screenPosition.y = Mathf.Clamp(screenPosition.y, 0, Screen.height);
            
            // 设置UI位置
            _progressCircle.rectTransform.position = screenPosition;
        }
        
        /// <summary>
        /// 更新进度显示
        /// </summary>
        private void UpdateProgressVisual() {
            if (_progressCircle != null) {
                _progressCircle.fillAmount = _currentProgress;
            }
        }
        
        /// <summary>
        /// 设置目标位置
        /// </summary>
        public void SetTargetPosition(Vector3 worldPosition) {
            _targetWorldPosition = worldPosition;
            UpdatePosition();
        }
    }
}
