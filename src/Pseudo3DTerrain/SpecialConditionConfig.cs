/*
 * Holds serializable settings for one special condition: an x range from xmin to xmax, a
 * transition distance, maximum position and rotation offsets, optional fixed X and Y target
 * positions, and flags for applying previous rotation and cursor offset. isActive and
 * currentWeight are inspector-visible state under the debug header; the class itself holds no
 * logic.
 */
using UnityEngine;

namespace Pseudo3DTerrain
{
    [System.Serializable]
    public class SpecialConditionConfig
    {
        [Header("激活条件")]
        public float xmin = 0f;
        public float xmax = 10f;

        [Header("过渡设置")]
        [Tooltip("过渡距离应小于等于1/2的(xmax-xmin)")]
        public float transitionDistance = 2f;  // 过渡距离
        
        [Header("位置偏移")]
        public Vector3 positionOffsetMax = Vector3.zero;
        
        [Header("角度偏移")]
        public Vector3 rotationOffsetMax = Vector3.zero;
        
        [Header("固定位置选项")]
        [Tooltip("当启用时，摄像机目标位置的X轴将向固定位置插值")]
        public bool useFixedPositionX = false;
        
        [Tooltip("当启用时，摄像机目标位置的Y轴将向固定位置插值")]
        public bool useFixedPositionY = false;
        
        [Tooltip("当使用固定位置时，摄像机目标位置将向固定位置插值")]
        public Vector3 fixedPosition = Vector3.zero;
        
        [Header("调试")]
        public bool isActive = false;
        public float currentWeight = 0f;
        
        [Header("应用设置")]
        public bool applyPreviousRotation = true;
        public bool enableCursorOffset = true;
    }
}
