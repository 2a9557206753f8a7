/*
 * Drives MainScene through the TestGame helpers and checks which Animator state or parameter the
 * sign and the mole end on after level start, tutorials, trigger components and raw
 * AnimationEventArgs events. Each test starts the level itself. The Find-based properties below
 * run Find on every read, so after a level reload they reach the new objects. Send takes an event
 * from EventManager.Allocate, configures it and invokes it at once, so the next assertion already
 * sees its effect. Set and SignTriggerWith take member names as strings, which the compiler does
 * not check.
 */
using System;
using System.Reflection;
using StandIn;
using UnityEngine;
using Xunit;
using zFrame.Event;
using static TestGame;

/// <summary>
/// Animation events on MainScene's AnimatedSign (EventAnimationPlayer, and an AnimationEventTrigger that waves 1 s after
/// start) and CheeringMole (AnimationReceiver of "Cheer" and "Jump").
/// </summary>
public class AnimationEventTests
{
    private static Animator Sign => Find<Animator>("AnimatedSign");
    private static Animator Mole => Find<Animator>("CheeringMole");
    private static AnimationEventTrigger SignTrigger => Find<AnimationEventTrigger>("AnimatedSign");

    private static void Send(string name, GameObject target = null, object parameter = null)
        => EventManager.Allocate<AnimationEventArgs>().Config(name, target, parameter).Invoke();

    /// <summary>The sign's trigger set to send a parameter of this kind (None, Bool, Float, Int, Trigger).</summary>
    private static AnimationEventTrigger SignTriggerWith(string kind, string name)
    {
        // The parameter enum is a non-public nested type. If it is renamed, GetNestedType gives
        // null and Enum.Parse throws; a misspelled kind makes Enum.Parse throw as well.
        var kinds = typeof(AnimationEventTrigger).GetNestedType("AnimationParameterType", BindingFlags.NonPublic);
        return SignTrigger.Set("parameterType", Enum.Parse(kinds, kind)).Set("animationName", name);
    }

    private static void RunTutorial(string id)
    {
        // The loop that follows clicks Continue until the state leaves Tutorial, so a tutorial
        // that never finishes hangs the test.
        TutorialManager.Instance.TriggerTutorial(id);
        while (GameStateManager.Instance.CurrentState == GameState.Tutorial) Click("TutorialContinueButton");
    }

    [Fact]
    public void ACompletedTutorialAndTheDelayedTriggerPlayTheSignAndTheMole()
    {
        StartLevel();
        Assert.Equal("Celebrate", Host.CurrentState(Sign)); // LevelStart's mapped animation
        Assert.Equal("Cheer", Host.CurrentState(Mole));
        // One second covers the trigger's 1 s delay after start, so the sign ends on Wave.
        Host.Run(1f);
        Assert.Equal("Wave", Host.CurrentState(Sign));
        Assert.Single(Host.Logs, l => l.Contains("Playing animation 'Celebrate' on AnimatedSign")); // added once, though registered twice

        GameManager.Instance.TriggerFailRetryForTest(); // the reloaded sign takes the place of the unloaded one
        // Lets the reload run before the FailRetry tutorial is clicked through.
        Host.Run(0.1f);
        while (GameStateManager.Instance.CurrentState == GameState.Tutorial) Click("TutorialContinueButton");
        Assert.Single(Host.Logs, l => l.Contains("教程 'FailRetry' 完成"));
        Assert.False(Logged("Animator not found"));
    }

    [Fact]
    public void TheTriggersParameterKindSetsThatAnimatorParameterOrPlaysTheState()
    {
        StartLevel();
        SignTriggerWith("Bool", "Hidden").TriggerAnimationEvent();
        SignTriggerWith("Float", "Speed").Set("floatValue", 2.5f).TriggerAnimationEvent();
        SignTriggerWith("Int", "Mood").Set("intValue", 3).TriggerAnimationEvent();
        SignTriggerWith("Trigger", "Hop").TriggerAnimationEvent();
        Assert.Equal((true, 2.5f, 3, true), (Sign.GetBool("Hidden"), Sign.GetFloat("Speed"), Sign.GetInteger("Mood"), Sign.GetBool("Hop")));
        // Setting parameters leaves the state that LevelStart played unchanged.
        Assert.Equal("Celebrate", Host.CurrentState(Sign));

        SignTrigger.TriggerAnimation("Bounce"); // called by name: no parameter
        Assert.Equal("Bounce", Host.CurrentState(Sign));
        SignTriggerWith("None", "Spin").TriggerAnimationEvent();
        Assert.Equal("Spin", Host.CurrentState(Sign));
        Send("Roll", null, 2.0); // a double is no parameter kind: the state plays
        Assert.Equal("Roll", Host.CurrentState(Sign));
        Send("Flip", null, "Flip");
        Assert.Equal("Flip", Host.CurrentState(Sign));
        // A string parameter plays the state of the event's name and sets no bool of that name.
        Assert.False(Sign.GetBool("Flip"));
    }

    [Fact]
    public void ThePlayerTakesOnlyItsOwnTargetsAndItsSupportedNames()
    {
        StartLevel();
        Send("Spin", Find("CheeringMole"));
        // An event aimed at another object leaves the sign alone.
        Assert.Equal("Celebrate", Host.CurrentState(Sign));
        Send("Spin", Find("AnimatedSign"));
        Assert.Equal("Spin", Host.CurrentState(Sign));

        Find<EventAnimationPlayer>("AnimatedSign").Set("supportedAnimations", new[] { "Wave", "Roll" });
        Send("Hop");
        // Hop is not listed and the match is case-sensitive, so neither event plays.
        Send("wave");
        Assert.Equal("Spin", Host.CurrentState(Sign));
        Send("Wave");
        Assert.Equal("Wave", Host.CurrentState(Sign));
    }

    [Fact]
    public void ACompletedTutorialPlaysItsMappedAnimationElseTheDefault()
    {
        StartLevel();
        RunTutorial("GameStart");
        Assert.Equal("Nod", Host.CurrentState(Sign));

        var sign = Find<EventAnimationPlayer>("AnimatedSign");
        // A Trigger parameter makes the completed tutorial set Hop instead of changing the state.
        sign.AddTutorialAnimation("StaminaTip", "Hop", new EventAnimationPlayer.AnimationParameter { type = EventAnimationPlayer.AnimationParameter.ParameterType.Trigger });
        RunTutorial("StaminaTip");
        Assert.True(Sign.GetBool("Hop"));
        Assert.Equal("Nod", Host.CurrentState(Sign));

        sign.Set("defaultTutorialCompleteAnimation", "");
        // Spin gives a known state, so the test can check that GeneralFail plays nothing.
        Send("Spin");
        RunTutorial("GeneralFail");
        Assert.Equal("Spin", Host.CurrentState(Sign));
        Assert.True(Logged("教程 'GeneralFail' 完成，但没有配置对应的动画"));
    }

    [Fact]
    public void TheTriggerFiresOnEnableAtOnceOrAfterItsDelay()
    {
        StartLevel();
        var trigger = SignTrigger.Set("triggerOnEnable", true).Set("delay", 0f).Set("animationName", "Pop");
        trigger.enabled = false;
        // Turning the component off and on again runs its enable logic once more.
        trigger.enabled = true;
        Assert.Equal("Pop", Host.CurrentState(Sign));

        trigger.Set("delay", 0.5f).Set("animationName", "Peek");
        trigger.enabled = false;
        trigger.enabled = true;
        // 0.4 s is short of the 0.5 s delay; the next 0.2 s passes it.
        Host.Run(0.4f);
        Assert.Equal("Pop", Host.CurrentState(Sign));
        Host.Run(0.2f);
        Assert.Equal("Peek", Host.CurrentState(Sign));
    }

    [Fact]
    public void RequestsReachAnEnabledReceiverForItsListedNamesAndTutorialsPlayItsFirst()
    {
        StartLevel();
        AnimationEventManager.Instance.RequestAnimation("Jump");
        Assert.Equal("Jump", Host.CurrentState(Mole));
        AnimationEventManager.Instance.RequestAnimation("Dance");
        // Dance is not among the receiver's names, so Jump stays.
        Assert.Equal("Jump", Host.CurrentState(Mole));

        RunTutorial("StaminaTip");
        // The tutorial plays the receiver's first name, Cheer.
        Assert.Equal("Cheer", Host.CurrentState(Mole));

        var receiver = Find<AnimationReceiver>("CheeringMole");
        receiver.enabled = false;
        AnimationEventManager.Instance.RequestAnimation("Jump");
        // A disabled receiver ignores requests until it is enabled again.
        Assert.Equal("Cheer", Host.CurrentState(Mole));
        receiver.enabled = true;
        AnimationEventManager.Instance.RequestAnimation("Jump");
        Assert.Equal("Jump", Host.CurrentState(Mole));
    }
}
