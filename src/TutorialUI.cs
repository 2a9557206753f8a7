using UnityEngine;

/// <summary>
/// 教程UI抽象基类
/// 为所有教程UI提供统一的接口
/// </summary>
public abstract class TutorialUI : MonoBehaviour
{
    /// <summary>
    /// 显示教程步骤
    /// </summary>
    /// <param name="step">教程步骤数据</param>
    public abstract void ShowStep(TutorialStep step);

    /// <summary>
    /// 隐藏教程UI
    /// </summary>
    public abstract void Hide();

    /// <summary>
    /// 跳过当前教程步骤
    /// </summary>
    public abstract void SkipCurrent();
}
