/*
 * Lets any event payload publish itself with args.Invoke(), forwarding to EventManager, and lists
 * the GameEvent ids that payloads use as EventType.
 */
namespace zFrame.Event
{
    public static class EventManagerEx
    {
        public static void Invoke(this BaseEventArgs args)
        {
            EventManager.Invoke(args);
        }
    }

    public enum GameEvent
    {
        TutorialStarted,
        TutorialCompleted,
        TutorialStepChanged,
        PlayAnimation,
        AnimationCompleted,
        GameStateChanged,
        LevelStarted,
        LevelCompleted,
        Victory,
        LanguageChanged,
        FailRetry
    }
}
