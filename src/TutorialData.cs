using System;
using System.Collections.Generic;
using UnityEngine;
using zFrame.Event;

/// <summary>
/// 教程触发时机枚举
/// </summary>
public enum TutorialTriggerType
{
    /// <summary>
    /// Unity stores enums as their integer values, so inserting or reordering members changes data
    /// already saved.
    /// </summary>
    OnGameStart,        // 游戏开始时
    OnCollisionEnter,   // 碰撞进入时
    OnInteraction,      // 交互时
    OnTimer,           // 定时触发
    OnEvent,           // 事件触发
    OnTutorialCompleted, // 教程完成时
    OnStateChange,     // 状态改变时
    Manual             // 手动触发
}

/// <summary>
/// 教程显示类型
/// </summary>
public enum TutorialDisplayType
{
    /// <summary>
    /// The same ordering rule applies here: new members belong at the end.
    /// </summary>
    TextPopup,         // 文本弹窗
    ImagePopup,        // 图片弹窗
    VideoPlay,         // 视频播放
    Animation,         // 动画演示
    Highlight,         // 高亮对象
    ArrowPointer,      // 箭头指示
    Tooltip,          // 工具提示
    FullScreenOverlay, // 全屏遮罩
    ControlGuide       // 控制指南
}

/// <summary>
/// 教程数据
/// A tutorial asset; triggerZoneName names the scene object that gets the trigger component
/// (OnCollisionEnter / OnInteraction), since an asset cannot reference a scene object.
/// </summary>
public class TutorialData : ScriptableObject
{
    public string tutorialId;
    public string tutorialName;
    public TutorialTriggerType triggerType;
    public string triggerZoneName;
    public List<TutorialStep> steps = new List<TutorialStep>();
}

/// <summary>
/// 教程步骤
/// </summary>
[Serializable]
public class TutorialStep
{
    public LocalizedText description = new LocalizedText();

    public void SetDescription(string chinese, string english)
    {
        description.chinese = chinese;
        description.english = english;
    }
}
