using System.Collections.Generic;
using Pseudo3DTerrain;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using zFrame.Event;

/// <summary>
/// The build's two scenes, MainMenu (index 0) and MainScene (index 1), laid out in code as the editor would
/// have laid them out. Art is a blank placeholder: cubes and empty meshes.
/// </summary>
public static class MoleScenes
{
    /// <summary>
    /// Layers are used as bit masks, 1 &lt;&lt; layer: GroundLayer 8 gives 256 and PlayerLayer 9
    /// gives 512. The ground, the controller's ground mask and both enemies' obstacle masks all
    /// derive from GroundLayer, so it has to change in one place only.
    /// </summary>
    public const int GroundLayer = 8;
    public const int PlayerLayer = 9;
    public const int EnemyLayer = 10;

    /// <summary>
    /// These must stay equal to the clip names SFX_Button1 and SFX_Button2 made in Register, which
    /// also go into the AudioManager's sfx list and its Buttons group.
    /// </summary>
    private static readonly string[] ButtonSounds = { "SFX_Button1", "SFX_Button2" };
    private static Dictionary<string, AudioClip> _clips;
    private static List<TutorialData> _tutorials;

    /// <summary>Registers both scenes with the host; assets (clips, tutorials) are made once a run.</summary>
    public static void Register()
    {
        // Each call to Register builds a fresh dictionary, so running it twice replaces every
        // clip.
        _clips = new Dictionary<string, AudioClip>();
        // Each entry is a clip name and a length in seconds. All clips are silent placeholders.
        foreach (var (clipName, seconds) in new[] { ("MoleSong", 120f), ("SFX_Dig", 0.5f), ("SFX_Button1", 0.2f), ("SFX_Button2", 0.2f),
                     ("SFX_Eat", 0.4f), ("SFX_Finish", 0.4f), ("SFX_Attack", 0.5f), ("SFX_Angry", 1f), ("SFX_Sigh", 1f),
                     ("SFX_HookLaunch", 0.3f), ("SFX_HookRetrieve", 0.3f), ("SFX_HookHit", 0.3f) })
        {
            // Mono at 44100 Hz, so the sample count is seconds times 44100: 0.2 s gives 8820
            // samples and 120 s gives 5,292,000. The int cast truncates, so a product just under a
            // whole number loses one sample.
            _clips[clipName] = AudioClip.Create(clipName, (int)(seconds * 44100), 1, 44100, false);
        }
        // Ids must stay unique, because TutorialById returns the first match. Each step pair is
        // (Chinese, English).
        _tutorials = new List<TutorialData>
        {
            Tutorial("LevelStart", "Level start", TutorialTriggerType.OnGameStart, null,
                ("按住鼠标左键挖掘泥土", "Hold the left mouse button to dig"), ("靠近食物按住 E 进食", "Hold E near food to eat")),
            Tutorial("GameStart", "Game start", TutorialTriggerType.OnGameStart, null, ("欢迎来到地下世界", "Welcome underground")),
            Tutorial("FailRetry", "Fail and retry", TutorialTriggerType.OnEvent, null,
                ("别灰心，再来一次", "Don't give up, try again"), ("注意躲开敌人", "Keep away from the enemies")),
            Tutorial("GeneralFail", "General fail", TutorialTriggerType.OnEvent, null, ("失败了，再试一次", "You failed, try again")),
            Tutorial("StaminaTip", "Stamina tip", TutorialTriggerType.OnEvent, null, ("体力耗尽了，记得吃东西", "Out of stamina: remember to eat")),
            Tutorial("DigZone", "Dig zone", TutorialTriggerType.OnCollisionEnter, "DigTutorialZone", ("这里的泥土很松软", "The soil here is soft")),
            Tutorial("FoodZone", "Food zone", TutorialTriggerType.OnInteraction, "FoodTutorialZone", ("按 E 查看", "Press E to look")),
        };
        // Scenes are added in this order; the class summary gives MainMenu index 0 and MainScene
        // index 1.
        Host.AddScene("MainMenu", BuildMainMenu);
        Host.AddScene("MainScene", BuildMainScene);
    }

    /// <summary>
    /// Gives null for an unknown id, and that null goes straight into a Set, so a misspelled id
    /// silently leaves the field empty. Throws if Register has not run, since _tutorials is still
    /// null then.
    /// </summary>
    public static TutorialData TutorialById(string id) => _tutorials.Find(t => t.tutorialId == id);

    /// <summary>
    /// A null zone means no trigger zone. With no steps the tutorial keeps an empty step list.
    /// </summary>
    private static TutorialData Tutorial(string id, string title, TutorialTriggerType trigger, string zone, params (string cn, string en)[] steps)
    {
        var data = ScriptableObject.CreateInstance<TutorialData>();
        // Overrides the type name that CreateInstance gives, so the asset is named by its id.
        data.name = id;
        data.tutorialId = id;
        data.tutorialName = title;
        data.triggerType = trigger;
        data.triggerZoneName = zone;
        foreach (var (cn, en) in steps)
        {
            var step = new TutorialStep();
            step.SetDescription(cn, en);
            data.steps.Add(step);
        }
        return data;
    }

    /// <summary>
    /// Throws KeyNotFoundException for a name not made in Register. The result keeps the order of
    /// the names.
    /// </summary>
    private static AudioClip[] Clips(params string[] names) => System.Array.ConvertAll(names, n => _clips[n]);

    // ===== MainMenu =====

    private static void BuildMainMenu()
    {
        // GameStateManager comes first: GameManager subscribes to it in its Awake.
        var stateObject = new GameObject("GameStateManager");
        stateObject.AddComponent<GameStateManager>();
        // The manager gets its own list, so changing it leaves _tutorials alone; the TutorialData
        // objects themselves are shared.
        stateObject.AddComponent<TutorialManager>().Set("tutorials", new List<TutorialData>(_tutorials));

        new GameObject("GameManager").AddComponent<GameManager>()
            .Set("levelStartTutorial", TutorialById("LevelStart"))
            .Set("failAndRetryTutorial", TutorialById("FailRetry"));

        // Only the dig and button sounds go to the AudioManager; every other clip is handed
        // directly to the script that uses it.
        new GameObject("AudioManager").AddComponent<AudioManager>()
            .Set("bgmClips", Clips("MoleSong"))
            .Set("sfxClips", Clips("SFX_Dig", "SFX_Button1", "SFX_Button2"))
            .Set("audioGroups", new[] { new AudioGroup { groupName = "Buttons", clips = Clips("SFX_Button1", "SFX_Button2") } });

        new GameObject("AnimationEventManager").AddComponent<AnimationEventManager>();

        var canvas = UI("MenuCanvas", null);
        canvas.AddComponent<Canvas>();
        var title = UI("Title", canvas.transform);
        Label("TitleText", title.transform, "鼠鼠挖洞");
        var titleAnimator = title.AddComponent<Animator>();

        canvas.AddComponent<MainMenuUIController>()
            .Set("startGameButton", Button("StartButton", canvas.transform, "开始游戏", "Start Game"))
            .Set("quitGameButton", Button("QuitButton", canvas.transform, "退出游戏", "Quit Game"))
            .Set("chineseButton", Button("ChineseButton", canvas.transform, "中文", "中文"))
            .Set("englishButton", Button("EnglishButton", canvas.transform, "English", "English"))
            .Set("titleSwitchAnimator", titleAnimator)
            .Set("buttonSFX", ButtonSounds);
    }

    // ===== MainScene =====

    private static void BuildMainScene()
    {
        // Camera and player: the camera turns 180 degrees to face the terrain plane (z = 0) from +z.
        var cameraObject = new GameObject("Main Camera") { tag = "MainCamera" };
        var camera = cameraObject.AddComponent<Camera>();

        // The enemies find the player by layer, because their target masks are built from
        // PlayerLayer.
        var player = new GameObject("Player") { tag = "Player", layer = PlayerLayer };
        // A 1 by 2 by 1 box centred 1 up spans y 0 to 2, so the player's pivot sits at its feet.
        player.AddComponent<BoxCollider>().size = new Vector3(1f, 2f, 1f);
        player.GetComponent<BoxCollider>().center = new Vector3(0f, 1f, 0f);
        player.AddComponent<Animator>();
        player.AddComponent<StaminaSystem>();
        // Only the Ground layer counts as ground for the controller (mask 256).
        var controller = player.AddComponent<CharacterController2D5D>().Set("_groundLayers", (LayerMask)(1 << GroundLayer));

        // The single special condition covers x from 20 to 30.
        cameraObject.AddComponent<SmoothCameraFollow>()
            .Set("_playerTransform", player.transform)
            .Set("_cameraZPosition", 10f)
            .Set("_rotationTriggerY", 3f)
            .Set("_mainCamera", camera)
            .Set("_specialConditionConfigs", new List<SpecialConditionConfig>
            {
                new SpecialConditionConfig { xmin = 20f, xmax = 30f, transitionDistance = 2f, positionOffsetMax = new Vector3(0f, 2f, 0f) }
            });

        var ground = new GameObject("Ground") { layer = GroundLayer };
        // 200 by 1 by 4, centred 0.5 down: the top face is at y 0 and it spans x -100 to 100. This
        // covers the patrol points (-40, -32), the miner (40) and the victory zone (60).
        ground.AddComponent<BoxCollider>().size = new Vector3(200f, 1f, 4f);
        ground.transform.position = new Vector3(0f, -0.5f, 0f);

        var terrain = new GameObject("Terrain");
        // The terrain sits 2 below the origin, under the ground's top face. Its mesh starts empty,
        // so Show lists it only once it has vertices.
        terrain.transform.position = new Vector3(0f, -2f, 0f);
        terrain.AddComponent<MeshFilter>().sharedMesh = new Mesh();
        terrain.AddComponent<MeshRenderer>();
        var terrain2D5D = terrain.AddComponent<Terrain2D5D>().Set("_width", 40).Set("_height", 16);

        // HUD canvas: dig ring, menus, counters, stamina and the tutorial popup.
        var hud = UI("HUD", null);
        // The same Canvas and camera are handed to DigProgressUI so it can place the ring.
        var hudCanvas = hud.AddComponent<Canvas>();
        var ring = UI("ProgressCircle", hud.transform).AddComponent<Image>();
        var digProgress = UI("DigProgress", hud.transform).AddComponent<DigProgressUI>()
            .Set("_progressCircle", ring).Set("_canvas", hudCanvas).Set("_mainCamera", camera);

        // Added only after the HUD exists, because it needs digProgress; it also reuses the
        // controller made above.
        player.AddComponent<PlayerExcavation>()
            .Set("_terrain", terrain2D5D).Set("_playerTransform", player.transform).Set("_mainCamera", camera)
            .Set("_digProgressUI", digProgress).Set("_characterController", controller);
        player.AddComponent<InteractionManager>().Set("_digProgressUI", digProgress);

        var pausePanel = UI("PausePanel", hud.transform);
        var victoryPanel = UI("VictoryPanel", hud.transform);
        var gameOverPanel = UI("GameOverPanel", hud.transform);
        var retryButton = Button("RetryButton", gameOverPanel.transform, "重试", "Retry");
        hud.AddComponent<InGameUIController>()
            .Set("inGameMenuPanel", pausePanel)
            .Set("pausedText", Label("PausedText", pausePanel.transform, ""))
            .Set("resumeButton", Button("ResumeButton", pausePanel.transform, "继续", "Resume"))
            .Set("quitToMenuButton", Button("QuitToMenuButton", pausePanel.transform, "返回主菜单", "Main Menu"))
            .Set("switchLanguageButton", Button("SwitchLanguageButton", pausePanel.transform, "English", "中文"))
            .Set("victoryPanel", victoryPanel)
            .Set("victoryMessageText", Label("VictoryMessage", victoryPanel.transform, ""))
            .Set("victoryContinueButton", Button("ContinueButton", victoryPanel.transform, "继续", "Continue"))
            .Set("gameOverPanel", gameOverPanel)
            .Set("gameOverText", Label("GameOverText", gameOverPanel.transform, ""))
            .Set("retryButton", retryButton)
            .Set("retryText", Label("RetryText", gameOverPanel.transform, ""))
            .Set("gameOverQuitButton", Button("GameOverQuitButton", gameOverPanel.transform, "返回主菜单", "Main Menu"))
            .Set("scoreText", HudText("ScoreText", hud.transform))
            .Set("livesText", HudText("LivesText", hud.transform))
            .Set("levelText", HudText("LevelText", hud.transform));

        var staminaBar = UI("StaminaBar", hud.transform);
        staminaBar.AddComponent<StaminaSliderUI>()
            .Set("_staminaSlider", UI("StaminaSlider", staminaBar.transform).AddComponent<Slider>())
            .Set("_staminaText", HudText("StaminaText", staminaBar.transform));

        var tutorialRoot = UI("TutorialPopup", hud.transform);
        var tutorialPanel = UI("TutorialPanel", tutorialRoot.transform);
        // Only the panel starts hidden. The popup script sits on the active root, so it still
        // wakes and can show the panel later.
        tutorialPanel.SetActive(false);
        tutorialRoot.AddComponent<TutorialPopupUI>()
            .Set("panel", tutorialPanel)
            .Set("text", Label("TutorialText", tutorialPanel.transform, ""))
            .Set("continueButton", Button("TutorialContinueButton", tutorialPanel.transform, "继续", "Continue"));

        var failRetry = new GameObject("FailRetry");
        failRetry.AddComponent<FailRetryTutorialListener>().Set("failRetryTutorialData", TutorialById("FailRetry"));
        failRetry.AddComponent<SmartFailRetryManager>()
            .Set("generalFailTutorial", TutorialById("GeneralFail"))
            .Set("failDetectionTimeWindow", 6f)
            .Set("specificTutorials", new List<SmartFailRetryManager.SpecificFailTutorial>
            {
                new SmartFailRetryManager.SpecificFailTutorial { failReason = "StaminaDepleted", tutorialData = TutorialById("StaminaTip") }
            });

        BuildFood();
        BuildEnemy();
        BuildGoldMiner();

        // Zones: the level's end, and two tutorial zones that TutorialManager wires by name.
        Zone("VictoryZone", new Vector3(60f, 1f, 0f)).AddComponent<VictoryTrigger>().Set("tutorialId", "LevelStart");
        Zone("DigTutorialZone", new Vector3(10f, 1f, 0f));
        Zone("FoodTutorialZone", new Vector3(-6f, 1f, 0f));

        BuildAnimatedProps();
        BuildProps();
    }

    private static void BuildFood()
    {
        var promptPrefab = new GameObject("FoodPrompt");
        promptPrefab.AddComponent<UIFollower>();
        Label("PromptText", promptPrefab.transform, "");
        Host.Prefab(promptPrefab);

        var food = new GameObject("Food");
        // Placed 0.5 up, so it rests on the ground's top at y 0.
        food.transform.position = new Vector3(3f, 0.5f, 0f);
        food.AddComponent<BoxCollider>();
        var layers = new List<GameObject>();
        var core = Child("FoodCore", food.transform);
        // Layers are named FoodLayer1 to FoodLayer3 and stored in that order after the core.
        for (int i = 1; i <= 3; i++) layers.Add(Child("FoodLayer" + i, food.transform));
        food.AddComponent<FoodItem>()
            .Set("_engPromptText", "Hold E to eat")
            .Set("_cnPromptText", "按住 E 进食")
            .Set("_uiPromptPrefab", promptPrefab)
            .Set("_coreModel", core)
            .Set("_foodModels", layers)
            .Set("_eatSound", _clips["SFX_Eat"])
            .Set("_finishSound", _clips["SFX_Finish"]);
    }

    private static void BuildEnemy()
    {
        var pointA = new GameObject("PatrolA");
        pointA.transform.position = new Vector3(-40f, 0f, 0f);
        var pointB = new GameObject("PatrolB");
        pointB.transform.position = new Vector3(-32f, 0f, 0f);

        var enemy = new GameObject("Enemy") { layer = EnemyLayer };
        // Starts at -36, halfway between the patrol points at -40 and -32.
        enemy.transform.position = new Vector3(-36f, 0f, 0f);
        enemy.AddComponent<BoxCollider>().center = new Vector3(0f, 1f, 0f);
        enemy.AddComponent<NavMeshAgent>();
        enemy.AddComponent<AudioSource>();
        var animator = enemy.AddComponent<Animator>();
        Host.SetHuman(animator, true);
        // The event names are method names and must be kept exactly as spelled. The times are
        // seconds into each clip.
        Host.AddClipEvent(animator, "Attack", 0.1f, "OnAttackAnimationStart");
        Host.AddClipEvent(animator, "Attack", 1.5f, "OnAttackAnimationEnd");
        Host.AddClipEvent(animator, "Surprised", 2.1f, "OnSurprisedAnimationEnd");
        Host.AddClipEvent(animator, "Disappointed", 2f, "OnDisappointedAnimationEnd");
        enemy.AddComponent<EnemyAI>()
            .Set("patrolPoints", new[] { pointA.transform, pointB.transform })
            .Set("targetMask", (LayerMask)(1 << PlayerLayer))
            .Set("obstacleMask", (LayerMask)(1 << GroundLayer))
            .Set("attackAudioClip", _clips["SFX_Attack"])
            .Set("angryAudioClip", _clips["SFX_Angry"])
            .Set("signAudioClip", _clips["SFX_Sigh"]);
    }

    private static void BuildGoldMiner()
    {
        var hookPrefab = GameObject.CreatePrimitive(PrimitiveType.Cube);
        hookPrefab.name = "Hook";
        hookPrefab.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
        Host.Prefab(hookPrefab);

        var miner = new GameObject("GoldMiner");
        // The anchor sits 1 above the miner, at world y 9. The miner scans downward, hits the
        // player layer, and is blocked by the ground layer.
        miner.transform.position = new Vector3(40f, 8f, 0f);
        miner.AddComponent<AudioSource>();
        var anchor = Child("HookAnchor", miner.transform);
        anchor.transform.localPosition = new Vector3(0f, 1f, 0f);
        miner.AddComponent<GoldMinerEnemyAI>()
            .Set("hookAnchorPoint", anchor.transform)
            .Set("hookPrefab", hookPrefab)
            .Set("scanCenterDirection", Vector3.down)
            .Set("targetMask", (LayerMask)(1 << PlayerLayer))
            .Set("obstacleMask", (LayerMask)(1 << GroundLayer))
            .Set("launchSound", _clips["SFX_HookLaunch"])
            .Set("retrieveSound", _clips["SFX_HookRetrieve"])
            .Set("hitSound", _clips["SFX_HookHit"]);
    }

    private static void BuildAnimatedProps()
    {
        var sign = new GameObject("AnimatedSign");
        sign.transform.position = new Vector3(-3f, 2f, 2f);
        sign.AddComponent<Animator>();
        sign.AddComponent<EventAnimationPlayer>()
            .Set("tutorialAnimations", new List<EventAnimationPlayer.TutorialAnimationMapping>
            {
                new EventAnimationPlayer.TutorialAnimationMapping { tutorialId = "LevelStart", animationName = "Celebrate", parameter = new EventAnimationPlayer.AnimationParameter() }
            })
            .Set("defaultTutorialCompleteAnimation", "Nod");
        // The sign targets itself and plays Wave 1 second after it starts.
        sign.AddComponent<AnimationEventTrigger>()
            .Set("triggerOnStart", true)
            .Set("delay", 1f)
            .Set("targetObject", sign)
            .Set("animationName", "Wave");

        var mole = new GameObject("CheeringMole");
        mole.transform.position = new Vector3(-5f, 2f, 2f);
        mole.AddComponent<Animator>();
        mole.AddComponent<AnimationReceiver>()
            .Set("animationNames", new[] { "Cheer", "Jump" })
            .Set("listenToSpecificAnimations", true);
    }

    private static void BuildProps()
    {
        var spinner = GameObject.CreatePrimitive(PrimitiveType.Cube);
        spinner.name = "Spinner";
        spinner.transform.position = new Vector3(6f, 4f, 2f);
        spinner.AddComponent<Rotator>();

        var head = new GameObject("MouseHead");
        head.transform.position = new Vector3(0f, 6f, 2f);
        head.AddComponent<MouseControlledRotation>();

        var rock = GameObject.CreatePrimitive(PrimitiveType.Cube);
        rock.name = "OutlinedRock";
        rock.transform.position = new Vector3(8f, 4f, 2f);
        rock.AddComponent<MeshFilterNormalsFix>();

        var worm = new GameObject("SkinnedWorm");
        worm.transform.position = new Vector3(10f, 4f, 2f);
        // The worm uses the mesh of a separate cube made just for it; the worm and that cube share
        // one Mesh object.
        worm.AddComponent<SkinnedMeshRenderer>().sharedMesh = Host.Prefab(GameObject.CreatePrimitive(PrimitiveType.Cube)).GetComponent<MeshFilter>().sharedMesh;
        worm.AddComponent<SkinnedMeshNormalsFix>();
    }

    // ===== Building helpers =====

    private static GameObject UI(string name, Transform parent)
    {
        var go = new GameObject(name, typeof(RectTransform));
        // With worldPositionStays false the local values are kept, so a new child sits at its
        // parent's origin.
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    private static GameObject Child(string name, Transform parent)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go;
    }

    private static GameObject Zone(string name, Vector3 position)
    {
        var zone = new GameObject(name);
        zone.transform.position = position;
        var box = zone.AddComponent<BoxCollider>();
        // A 2 by 2 by 2 trigger, reaching 1 unit from the position along each axis.
        box.size = new Vector3(2f, 2f, 2f);
        box.isTrigger = true;
        return zone;
    }

    private static TMP_Text Label(string name, Transform parent, string text)
    {
        var label = UI(name, parent).AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    private static Text HudText(string name, Transform parent) => UI(name, parent).AddComponent<Text>();

    /// <summary>An EnhancedButton (it brings its Button and Image) with a TMP label child and the button sounds.</summary>
    private static Button Button(string name, Transform parent, string chinese, string english)
    {
        var go = UI(name, parent);
        // The label child is named after the button plus "Label" and starts empty.
        Label(name + "Label", go.transform, "");
        go.AddComponent<EnhancedButton>()
            .Set("chineseText", chinese)
            .Set("englishText", english)
            .Set("clickSoundNames", ButtonSounds);
        // Relies on EnhancedButton bringing a Button; without one this returns null.
        return go.GetComponent<Button>();
    }
}
