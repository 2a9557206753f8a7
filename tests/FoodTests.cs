/*
 * Covers eating the level's food by holding E, and the player's stamina that eating restores. Each
 * serving takes about 1.5 s of holding, adds 20 stamina and hides one food layer, starting from a
 * count of 3. After the last serving the food is disabled and destroyed about a second later,
 * unless ResetFood restores it. The tests move the player with held keys and read private fields,
 * such as the prompt follower, by reflection. They check the progress ring, the prompt, and the
 * stamina slider and text.
 */
using System.Linq;
using Pseudo3DTerrain;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static TestGame;

/// <summary>
/// Eating the food at (3, 0.5, 0) by holding E (InteractionManager on the player, or a
/// PlayerInteractionManager), and the player's stamina with its slider.
/// </summary>
public class FoodTests
{
    private static FoodItem Food => Find<FoodItem>("Food");
    private static StaminaSystem Stamina => Find<StaminaSystem>("Player");
    private static Image Ring => Find<Image>("ProgressCircle");
    /// <summary>
    /// Reads the food's private UIFollower and reports whether its prompt is visible.
    /// </summary>
    private static bool PromptShown(Interactable food) => Field<UIFollower>(food, "_uiFollower").IsVisible;
    /// <summary>
    /// Counts the handlers on GameManager's private OnLanguageChanged delegate whose target is the
    /// given object, and gives 0 when the delegate is null.
    /// </summary>
    private static int LanguageHandlersOf(object o) =>
        Field<System.Delegate>(GameManager.Instance, "OnLanguageChanged")?.GetInvocationList().Count(d => d.Target == o) ?? 0;

    /// <summary>Starts the level and walks right to x = 1.2, within the food's range of 2.</summary>
    private static void NearFood()
    {
        StartLevel();
        Hold(KeyCode.D, 0.4f);
        Host.Run(0.3f);
    }

    [Fact]
    public void HoldingENearFoodEatsAServing()
    {
        NearFood();
        // Stamina goes down to 50, so a serving's +20 can be seen without hitting the 100 cap.
        Stamina.ReduceStamina(50f);
        Assert.True(PromptShown(Food));
        Assert.Equal("按住 E 进食", Text("PromptText"));
        // The prompt instance sits 2 above the food at (3, 0.5, 0).
        Assert.Equal(new Vector3(3f, 2.5f, 0f), Find("FoodPrompt(Clone)").transform.position);

        Host.KeyDown(KeyCode.E);
        Host.Run(0.75f);
        // Half of the 1.5 s meal fills the ring to about 0.5, and the prompt is hidden while
        // eating.
        Assert.InRange(Ring.fillAmount, 0.45f, 0.55f);
        Assert.False(PromptShown(Food));
        Host.Run(0.8f);
        // At 1.55 s the serving is done: 50 plus 20, the top layer hidden and the count down to 2.
        Assert.Equal(70f, Stamina.CurrentStamina);
        Assert.Equal(2, Food.CurrentEdibleCount);
        Assert.False(Find("FoodLayer3").activeSelf);
        Assert.True(Find("FoodLayer2").activeSelf);
        Assert.True(PromptShown(Food));
        Assert.False(Ring.gameObject.activeSelf);   // a finished meal ends the interaction
        Assert.Null(Find<InteractionManager>("Player").GetCurrentInteractable());

        Host.KeyUp(KeyCode.E);
        GameManager.Instance.ToggleLanguage();
        // The prompt text follows a language switch.
        Assert.Equal("Hold E to eat", Text("PromptText"));
    }

    [Fact]
    public void TheLastServingDropsTheFoodAndDestroysItASecondLater()
    {
        NearFood();
        var food = Food;
        // The food registers one language handler, which must be gone once the food is destroyed.
        Assert.Equal(1, LanguageHandlersOf(food));
        // Stamina goes down to 10, so three servings of 20 end at 70 without reaching the cap.
        Stamina.ReduceStamina(90f);
        for (int i = 0; i < 3; i++) Hold(KeyCode.E, 1.6f);
        Assert.Equal(70f, Stamina.CurrentStamina);
        Assert.Equal(0, Food.CurrentEdibleCount);
        Assert.False(Find("FoodCore").activeSelf);
        Assert.DoesNotContain(new[] { "FoodLayer1", "FoodLayer2", "FoodLayer3" }, n => Find(n).activeSelf);
        Assert.False(Food.GetComponent<Collider>().enabled);
        Assert.False(Ring.gameObject.activeSelf);
        Assert.False(PromptShown(Food));

        // Dropped from the manager: E starts nothing any more.
        Hold(KeyCode.E, 0.5f);
        Assert.Null(Find<InteractionManager>("Player").GetCurrentInteractable());
        // Only the three meals logged a start line, because the fourth press found nothing to
        // interact with.
        Assert.Equal(3, Host.Logs.Count(l => l.Contains("开始交互")));

        Host.Run(0.25f);   // 0.9 s since the last bite
        Assert.NotNull(Host.Find("Food"));
        // Between 0.9 and 1.1 s after the last bite the food is destroyed, and its prompt instance
        // and language handler go with it.
        Host.Run(0.2f);
        Assert.Null(Host.Find("Food"));
        Assert.Null(Host.Find("FoodPrompt(Clone)"));
        Assert.Equal(0, LanguageHandlersOf(food));
    }

    [Fact]
    public void ResetFoodAfterTheLastServingKeepsItAndOffersItAgain()
    {
        NearFood();
        for (int i = 0; i < 3; i++) Hold(KeyCode.E, 1.6f);
        // ResetFood is called after the last serving and before the delayed destroy, and 1.2 s
        // later the food still exists with all three servings.
        Food.ResetFood();
        Host.Run(1.2f);
        Assert.Equal(3, Food.CurrentEdibleCount);
        Assert.True(Find("FoodLayer3").activeSelf);
        Assert.True(Food.GetComponent<Collider>().enabled);
        Assert.True(PromptShown(Food));
        Hold(KeyCode.E, 1.6f);
        Assert.Equal(2, Food.CurrentEdibleCount);
    }

    [Fact]
    public void ReleasingEMovingLeavingTheGroundOrZeroStaminaCancels()
    {
        NearFood();
        var player = Find("Player").transform;

        // Each block below starts a meal and cancels it a different way: releasing E, pressing A,
        // lifting the player off the ground and emptying stamina.
        Host.KeyDown(KeyCode.E);
        Host.Run(0.5f);
        Host.KeyUp(KeyCode.E);
        Host.Frame();
        Assert.False(Ring.gameObject.activeSelf);
        Assert.True(PromptShown(Food));

        Host.KeyDown(KeyCode.E);
        Host.Run(0.5f);
        Host.KeyDown(KeyCode.A);
        Host.Frame();
        Host.KeyUp(KeyCode.A);
        Assert.False(Ring.gameObject.activeSelf);
        // E still held: a cancelled meal does not go on.
        Host.Run(1.5f);
        Host.KeyUp(KeyCode.E);
        Host.Frame();

        Host.KeyDown(KeyCode.E);
        Host.Run(0.5f);
        // Raising the player by 1 takes it off the ground for one frame.
        player.position += Vector3.up;
        Host.Frame();
        Assert.False(Ring.gameObject.activeSelf);
        player.position -= Vector3.up;
        Host.KeyUp(KeyCode.E);
        Host.Frame();

        Host.KeyDown(KeyCode.E);
        Host.Run(0.5f);
        Stamina.ReduceStamina(100f);
        Host.Frame();
        Assert.False(Ring.gameObject.activeSelf);
        Host.Run(1.5f);

        // None of the four meals finished, so all 3 servings remain.
        Assert.Equal(3, Food.CurrentEdibleCount);
        Assert.Equal(0f, Stamina.CurrentStamina);
    }

    [Fact]
    public void OnlyTheNearestFoodInRangeShowsItsPrompt()
    {
        StartLevel();
        var snack = new GameObject("Snack");
        snack.transform.position = new Vector3(0f, 0.5f, 0f);
        // The new food reuses the level food's prompt prefab, so it can show a prompt of its own.
        var snackFood = snack.AddComponent<FoodItem>().Set("_uiPromptPrefab", Field<GameObject>(Food, "_uiPromptPrefab"));
        Hold(KeyCode.D, 0.4f);
        Host.Run(0.3f);
        // Both foods are within 2, but only the nearer one shows its prompt.
        Assert.True(PromptShown(snackFood));   // 1.3 away
        Assert.False(PromptShown(Food));       // 1.9 away

        Hold(KeyCode.D, 0.3f);
        Host.Run(0.3f);
        Assert.True(PromptShown(Food));        // 1.0 away
        Assert.False(PromptShown(snackFood));  // out of range
    }

    [Fact]
    public void PlayerInteractionManagerEatsWhileEIsHeldWithoutCheckingThePlayer()
    {
        StartLevel();
        // The player's own manager is off, so only the helper object drives the food.
        Find<InteractionManager>("Player").enabled = false;
        var helper = new GameObject("Helper");
        helper.transform.position = new Vector3(3f, 2f, 0f);   // in the air over the food
        helper.AddComponent<PlayerInteractionManager>();
        Stamina.ReduceStamina(50f);
        Host.Run(0.2f);
        Assert.True(PromptShown(Food));

        // Walking does not cancel this manager's meal.
        Host.KeyDown(KeyCode.D);   // the player walks meanwhile
        Host.KeyDown(KeyCode.E);
        Host.Run(0.9f);
        // Releasing after 0.9 s resets progress: the next 0.9 s still leaves 3 servings, and only
        // 1.6 s of a single hold eats one.
        Host.KeyUp(KeyCode.E);
        Host.Frame();
        Host.KeyDown(KeyCode.E);
        Host.Run(0.9f);
        Assert.Equal(3, Food.CurrentEdibleCount);
        Host.Run(0.7f);
        Assert.Equal(2, Food.CurrentEdibleCount);
        Assert.Equal(70f, Stamina.CurrentStamina);
        Host.KeyUp(KeyCode.D);
        Host.KeyUp(KeyCode.E);

        // The last serving ends while this manager shows the prompt: it is hidden.
        Food.SetEdibleCount(1);
        Host.Frame();
        Host.KeyDown(KeyCode.E);
        Host.Run(0.5f);
        // Mid-meal this manager keeps the prompt shown.
        Assert.True(PromptShown(Food));
        // Up to 120 frames are stepped until the last serving is eaten, after which the prompt
        // must be hidden.
        for (int i = 0; i < 120 && Food.CurrentEdibleCount > 0; i++) Host.Frame();
        Assert.False(PromptShown(Food));
        Host.KeyUp(KeyCode.E);
    }

    [Fact]
    public void StaminaStaysWithinBoundsAndAtZeroStopsDiggingAndLosesTheLevel()
    {
        StartLevel();
        var slider = Find<Slider>("StaminaSlider");
        Assert.Equal("100/100", Text("StaminaText"));
        // 100 minus 37.6 leaves 62.4, so the slider reads 0.624 and the text shows the whole
        // number 62.
        Stamina.ReduceStamina(37.6f);
        Assert.Equal(0.624f, slider.value, 3);
        Assert.Equal("62/100", Text("StaminaText"));
        // Stamina is capped at 100, so adding 500 gives a full slider.
        Stamina.AddStamina(500f);
        Assert.Equal(1f, slider.value);
        Assert.Equal("100/100", Text("StaminaText"));

        // Holds the left button over the ground below the origin to start a dig, which shows the
        // progress ring.
        Vector3 spot = ScreenOf(new Vector3(0f, -0.5f, 0f));
        Host.MouseMove(spot.x, spot.y);
        Host.MouseButton(0, true);
        Host.Run(0.5f);
        Assert.True(Ring.gameObject.activeSelf);

        // Going past zero clamps stamina to 0, stops the dig and fails the level.
        Stamina.ReduceStamina(150f);
        Assert.False(Ring.gameObject.activeSelf);
        Assert.Equal(0f, slider.value);
        Assert.Equal("0/100", Text("StaminaText"));
        Assert.Equal(GameState.Failed, GameStateManager.Instance.CurrentState);

        // No new dig at 0, and further hits at 0 do not lose the level again.
        Host.MouseButton(0, false);
        Host.Frame();
        Host.MouseButton(0, true);
        Host.Run(0.5f);
        Assert.False(Ring.gameObject.activeSelf);
        Stamina.ReduceStamina(10f);
        Assert.Equal(1, GameManager.Instance.GetConsecutiveFails());
    }
}
