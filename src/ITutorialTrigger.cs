/*
 * Contract for a tutorial trigger: its data, firing method, triggered flag and two events.
 */
using System;
using UnityChan;
using UnityEngine;

public interface ITutorialTrigger {
    TutorialData TutorialData { get; }
    event Action OnTriggerActivated;
    event Action OnTutorialCompleted;
    void Trigger();
    bool IsTriggered { get; }
}
