using System;
using UnityEngine;

/// <summary>
/// 体力系统
/// The player's stamina, kept in 0..max; reaching 0 raises OnStaminaDepleted and loses the level.
/// </summary>
public class StaminaSystem : MonoBehaviour
{
    [Header("体力设置")]
    [SerializeField] private float maxStamina = 100f;

    private float _currentStamina;

    /// <summary>
    /// Raised with StaminaPercentage (0..1) after every change.
    /// </summary>
    public event Action<float> OnStaminaPercentageChanged;
    public event Action OnStaminaDepleted;

    public float MaxStamina => maxStamina;
    public float CurrentStamina => _currentStamina;
    public float StaminaPercentage => _currentStamina / maxStamina;

    private void Awake()
    {
        _currentStamina = maxStamina;
    }

    public void ReduceStamina(float amount)
    {
        SetStamina(_currentStamina - amount);
    }

    public void AddStamina(float amount)
    {
        SetStamina(_currentStamina + amount);
    }

    private void SetStamina(float value)
    {
        bool wasAboveZero = _currentStamina > 0f;
        _currentStamina = Mathf.Clamp(value, 0f, maxStamina);
        OnStaminaPercentageChanged?.Invoke(StaminaPercentage);

        // Only the drop to 0 ends the level; further hits at 0 do not call GameOver again.
        if (wasAboveZero && _currentStamina <= 0f)
        {
            OnStaminaDepleted?.Invoke();
            if (GameManager.Instance != null)
            {
                GameManager.Instance.GameOver();
            }
        }
    }
}
