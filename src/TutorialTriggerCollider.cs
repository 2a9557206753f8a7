/*
 * Triggers a tutorial by id the first time an object tagged Player enters or leaves this trigger
 * volume, depending on the two flags.
 */
using UnityEngine;

/// <summary>
/// 碰撞触发教程组件
/// 当玩家进入触发区域时自动触发教程
/// </summary>
public class TutorialTriggerCollider : MonoBehaviour
{
    [SerializeField] private string tutorialId;
    [SerializeField] private bool triggerOnEnter = true;
    [SerializeField] private bool triggerOnExit = false;

    private TutorialManager _tutorialManager;
    /// <summary>
    /// The enter and exit paths share this flag, so with both flags on only the first crossing
    /// fires. Nothing resets it, so each component fires at most once.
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
        // _tutorialManager is not serialized, so Initialize is the only way it gets set. The id
        // given here replaces any Inspector value.
        _tutorialManager = manager;
    }

    /// <summary>
    /// 进入触发区域
    /// </summary>
    /// <param name="other">碰撞的对象</param>
    private void OnTriggerEnter(Collider other)
    {
        if (triggerOnEnter && !_hasTriggered && other.CompareTag("Player"))
        {
            _tutorialManager.TriggerTutorial(tutorialId);
            _hasTriggered = true;
        }
    }

    /// <summary>
    /// 退出触发区域
    /// </summary>
    /// <param name="other">碰撞的对象</param>
    private void OnTriggerExit(Collider other)
    {
        if (triggerOnExit && !_hasTriggered && other.CompareTag("Player"))
        {
            _tutorialManager.TriggerTutorial(tutorialId);
            _hasTriggered = true;
        }
    }
}
