/*
 * Shows the player's stamina on a slider and an optional text label. Start finds the object tagged
 * Player, subscribes to its stamina-percentage event and draws the UI once. Later updates arrive
 * through that event, and OnDestroy unsubscribes.
 */
using UnityEngine;
using UnityEngine.UI;

public class StaminaSliderUI : MonoBehaviour
{
    [Header("体力UI")]
    [SerializeField] private Slider _staminaSlider; // 体力滑块
    [SerializeField] private Text _staminaText; // 可选：体力数值文本
    
    private StaminaSystem _playerStamina;
    
    void Start()
    {
        // 查找玩家对象上的体力系统组件
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        // If there is no tagged player, or it has no StaminaSystem, nothing subscribes and the UI
        // keeps its editor values.
        if (player != null)
        {
            _playerStamina = player.GetComponent<StaminaSystem>();
            if (_playerStamina != null)
            {
                // 订阅体力变化事件
                _playerStamina.OnStaminaPercentageChanged += UpdateStaminaUI;
                
                // 初始更新UI
                UpdateStaminaUI(_playerStamina.StaminaPercentage);
            }
        }
    }
    
    /// <summary>
    /// 更新体力UI显示
    /// </summary>
    private void UpdateStaminaUI(float percentage)
    {
        // 更新滑块值
        if (_staminaSlider != null)
        {
            _staminaSlider.value = percentage;
        }
        
        // 更新文本显示（如果有）
        if (_staminaText != null && _playerStamina != null)
        {
            // F0 rounds to whole numbers, so 72.6 out of 100 shows as "73/100".
            _staminaText.text = $"{_playerStamina.CurrentStamina:F0}/{_playerStamina.MaxStamina:F0}";
        }
    }
    
    // 退出游戏方法，供按钮调用
    public void QuitGame()
    {
        // Application.Quit has no effect while running in the Editor.
        Application.Quit();
    }
    
    void OnDestroy()
    {
        // 取消事件订阅，防止内存泄漏
        if (_playerStamina != null)
        {
            _playerStamina.OnStaminaPercentageChanged -= UpdateStaminaUI;
        }
    }
}
