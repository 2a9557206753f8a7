using UnityEngine;
using zFrame.Event;

/// <summary>
/// 胜利触发器
/// On a trigger collider: the player entering it sends the Victory event and wins the level, once.
/// </summary>
public class VictoryTrigger : MonoBehaviour
{
    /// <summary>
    /// Carried in the Victory event; may be empty.
    /// </summary>
    [SerializeField] private string tutorialId;

    private bool _hasTriggered = false;

    private void OnTriggerEnter(Collider other)
    {
        if (!_hasTriggered && other.CompareTag("Player"))
        {
            _hasTriggered = true;
            EventManager.Allocate<VictoryEventArgs>().Config(gameObject, tutorialId).Invoke();
            if (GameManager.Instance != null)
            {
                GameManager.Instance.Victory();
            }
        }
    }
}
