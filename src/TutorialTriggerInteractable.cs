/*
 * Triggers a tutorial by id the first time the interact key is pressed while an object tagged
 * Player is inside this trigger volume. The trigger callbacks track whether the player is in
 * range, and Update polls the key each frame.
 */
using UnityEngine;

/// <summary>
/// 交互物体触发教程组件
/// 当玩家与指定物体交互时触发教程
/// </summary>
public class TutorialTriggerInteractable : MonoBehaviour
{
    [SerializeField] private string tutorialId;
    [SerializeField] private KeyCode interactKey = KeyCode.E;

    private TutorialManager _tutorialManager;
    private bool _isInRange = false;
    /// <summary>
    /// Once set, this stays set: leaving and re-entering range does not allow a second trigger.
    /// </summary>
    private bool _hasTriggered = false;

    /// <summary>
    /// 初始化方法，用于运行时动态创建时设置参数
    /// </summary>
    /// <param name="id">教程ID</param>
    /// <param name="manager">教程管理器</param>
    public void Initialize(string id, TutorialManager manager)
    {
        tutorialId = id;
        // The manager reference is set only here, and the id given replaces any Inspector value.
        _tutorialManager = manager;
    }

    /// <summary>
    /// 更新方法，检测玩家交互
    /// </summary>
    private void Update()
    {
        if (_isInRange && !_hasTriggered && Input.GetKeyDown(interactKey))
        {
            _tutorialManager.TriggerTutorial(tutorialId);
            _hasTriggered = true;
        }
    }

    /// <summary>
    /// 进入交互范围
    /// </summary>
    /// <param name="other">碰撞的对象</param>
    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            _isInRange = true;
        }
    }

    /// <summary>
    /// 退出交互范围
    /// </summary>
    /// <param name="other">碰撞的对象</param>
    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            _isInRange = false;
        }
    }
}
