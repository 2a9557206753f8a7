/*
 * Turns the object to follow the mouse. Each frame the cursor's screen fraction, held off the
 * edges, maps linearly onto pitch and yaw limits; the rotation is optionally eased toward that
 * target and applied with zero roll. Start seeds the current angles from the existing rotation, so
 * easing begins from the object's present facing.
 */
using UnityEngine;

public class MouseControlledRotation : MonoBehaviour
{
    [Header("旋转配置")]
    [SerializeField] private bool smoothRotation = true;
    [SerializeField] private float rotationSpeed = 10f;
    
    [Header("X轴旋转设置 (上下)")]
    [SerializeField] private float minXRotation = -30f;
    [SerializeField] private float maxXRotation = 30f;
    
    [Header("Y轴旋转设置 (左右)")]
    [SerializeField] private float minYRotation = -60f;
    [SerializeField] private float maxYRotation = 60f;
    
    [Header("鼠标灵敏度")]
    [SerializeField] private float mouseSensitivity = 1f;
    
    [Header("边界缓冲")]
    [SerializeField] private float edgeBuffer = 0.05f;

    [SerializeField]
    private bool invertX;

    [SerializeField]
    private bool invertY;

    private Vector2 currentRotation = Vector2.zero;
    private Quaternion targetRotation;

    private void Start()
    {
        // 保存初始旋转
        currentRotation = new Vector2(transform.rotation.eulerAngles.x, transform.rotation.eulerAngles.y);
        
        // 修正角度到-180至180范围
        currentRotation.x = NormalizeAngle(currentRotation.x);
        currentRotation.y = NormalizeAngle(currentRotation.y);
    }

    private void Update()
    {
        // 获取归一化的鼠标位置
        Vector2 mousePosition = new Vector2(
            Input.mousePosition.x / Screen.width,
            Input.mousePosition.y / Screen.height
        );

        // 加入边界缓冲，防止角色触及画面边缘
        mousePosition.x = Mathf.Clamp(mousePosition.x, edgeBuffer, 1 - edgeBuffer);
        mousePosition.y = Mathf.Clamp(mousePosition.y, edgeBuffer, 1 - edgeBuffer);

        // 重映射到旋转范围
        float targetXRotation = Mathf.Lerp(minXRotation, maxXRotation, invertX ? 1 - mousePosition.y : mousePosition.y);
        float targetYRotation = Mathf.Lerp(minYRotation, maxYRotation, invertY ? 1 - mousePosition.x : mousePosition.x);

        // 应用灵敏度
        Vector2 targetRotation = new Vector2(targetXRotation, targetYRotation) * mouseSensitivity;

        // 根据设置选择直接应用或平滑过渡
        if (smoothRotation)
        {
            // Sensitivity scales the angle after mapping, so the limits are met exactly only at a
            // sensitivity of 1. The ease factor is per frame: at 60 fps with speed 10, about 17%
            // of the remaining gap closes each frame.
            currentRotation = Vector2.Lerp(currentRotation, targetRotation, Time.deltaTime * rotationSpeed);
        }
        else
        {
            currentRotation = targetRotation;
        }
        
        // 应用旋转到Transform
        transform.rotation = Quaternion.Euler(currentRotation.x, currentRotation.y, 0);
    }

    // 将角度标准化到-180至180范围
    private float NormalizeAngle(float angle)
    {
        // 先确保角度在-360至360之间
        angle = angle % 360;
        
        // 如果角度大于180，则减去360使其变为负角度
        if (angle > 180)
            angle -= 360;
        
        // 如果角度小于-180，则加上360使其变为正角度
        if (angle < -180)
            angle += 360;
        
        // The C# % operator keeps the sign, so 350 becomes -10 and -270 becomes 90; this lets the
        // first eased frames move the short way toward targets near 0.
        return angle;
    }
    
    // 可以在运行时动态修改旋转范围的方法
    public void SetRotationLimits(float minX, float maxX, float minY, float maxY)
    {
        // New limits apply from the next Update and are not checked; a min above its max just
        // reverses the direction of the mapping.
        minXRotation = minX;
        maxXRotation = maxX;
        minYRotation = minY;
        maxYRotation = maxY;
    }
}
