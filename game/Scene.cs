/*
 * Builds the game's start scene in code. Load resets the engine, points the save path at the given
 * folder, clears statics that a fresh process would start with empty, and builds every object
 * between BeginScene and EndScene. Because of that, no script wakes until all references are
 * wired. Build makes the World, Player and Menu roots, then BuildIsland and BuildMenu fill the
 * inspector fields with values, templates and named placeholders. Templates are assets that never
 * run and exist to be copied. The returned Scene keeps the main components for Commands to drive
 * and report on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.PostProcessing;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// The scene that the engine would load: the game's objects with their inspector values, built in
/// code with the game's own classes. Missing art and sound are blank placeholders with names.
/// </summary>
public class Scene
{
    /// <summary>
    /// These are kept so Commands can reach the island, controller, picker and music without
    /// searching.
    /// </summary>
    public IslandGenerator isle;
    public MenuManager menu;
    public GameObject player;
    public AnnwnFirstPersonController controller;
    public PlayerPicker picker;
    public MusicManager music;

    public static Scene Load(string dataPath)
    {
        // Resetting first makes the engine forget objects and errors from any earlier Load.
        Engine.Reset();
        // CreateDirectory leaves a folder that already exists as it is.
        Directory.CreateDirectory(dataPath);
        Application.persistentDataPath = dataPath;
        // Statics start empty in a new process.
        SaveLoad.savedGames = new List<SaveGame>();
        MenuManager.cheats_enabled = false;

        var scene = new Scene();
        // While this scope is open no Awake or OnEnable runs, so those calls see every field that
        // Build sets. EndScene then wakes each top-level object.
        Engine.BeginScene();
        scene.Build();
        Engine.EndScene();
        return scene;
    }

    /// <summary>
    /// The local position is set after parenting with worldPositionStays false, so y is the height
    /// above the parent. Head, for example, sits 1.8 above Player.
    /// </summary>
    static GameObject Obj(string name, GameObject parent = null, float y = 0f)
    {
        var go = new GameObject(name);
        if (parent != null)
            go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = new Vector3(0f, y, 0f);
        return go;
    }

    static GameObject Template(string name)
    {
        // A plain object marked as an asset, so its scripts never run and Find and physics skip
        // it.
        return Engine.MakeTemplate(new GameObject(name));
    }

    static AudioClip Clip(string name, float seconds)
    {
        // One channel at 44100 samples a second, so a 4 second clip has 176400 samples. The cast
        // truncates any fraction.
        return AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
    }

    /// <summary>
    /// Text uses the given colour normally and when pressed, and turns cyan on hover. The padding
    /// is 20 on the left and right and 5 on the top and bottom.
    /// </summary>
    static GUIStyle Style(Color text)
    {
        var s = new GUIStyle();
        s.normal.textColor = text;
        s.active.textColor = text;
        s.hover.textColor = Color.cyan;
        s.padding = new RectOffset(20, 20, 5, 5);
        return s;
    }

    // Fills the art, sound, style and curve fields that the inspector would hold with placeholders
    // named after the fields.
    static void Placeholders(object component)
    {
        // Only public instance fields are read, and only null ones are filled. Values set earlier
        // in Build therefore stay, so this must be called after those assignments.
        foreach (FieldInfo f in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            if (f.GetValue(component) != null)
                continue;
            // Types are matched exactly, so a field declared as Texture2D rather than Texture is
            // not filled.
            if (f.FieldType == typeof(Texture))
                f.SetValue(component, new Texture2D(256, 256) { name = f.Name });
            else if (f.FieldType == typeof(AudioClip))
                f.SetValue(component, Clip(f.Name, 1f));
            else if (f.FieldType == typeof(GUIStyle))
                f.SetValue(component, Style(f.Name == "greyStyle" ? Color.grey : Color.white));
            else if (f.FieldType == typeof(AnimationCurve))
                f.SetValue(component, AnimationCurve.Linear(0f, 0f, 1f, 1f));
        }
    }

    void Build()
    {
        // World first: its Start makes the pools before the menu generates the title backdrop.
        GameObject world = Obj("World");
        // Layer 8 is the only layer that the aim command's ray tests.
        world.layer = 8;
        isle = world.AddComponent<IslandGenerator>();

        player = Obj("Player");
        player.tag = "Player";
        controller = player.AddComponent<AnnwnFirstPersonController>();
        GameObject head = Obj("Head", player, 1.8f);
        // The controller turns the root left and right and this head up and down.
        controller.head = head.transform;
        picker = head.AddComponent<PlayerPicker>();
        head.AddComponent<AudioSource>();
        GameObject cam = Obj("Camera", head);
        picker.cam = cam.AddComponent<Camera>();
        cam.AddComponent<PostProcessingBehaviour>();
        picker.annwnFPC = controller;
        // The cursor and highlight objects are children of Player, not of Head, so the head's
        // pitch does not move them.
        picker.cursor = Obj("Cursor", player);
        picker.cursorFaceOn = Obj("Cursor Face On", player);
        picker.squareHighlight = Obj("Square Highlight", player);
        picker.squareHighlight.AddComponent<Ripple>().stretch = true;
        picker.vfxFeed = Obj("Feed Particles", head).AddComponent<ParticleSystem>();
        picker.vfxDrain = Obj("Drain Particles", head).AddComponent<ParticleSystem>();
        picker.isle = isle;
        // Runs after every picker field set above, so only its remaining art, sound and style
        // fields get placeholders.
        Placeholders(picker);

        GameObject menuObj = Obj("Menu");
        menu = menuObj.AddComponent<MenuManager>();
        CampaignManager campaign = menuObj.AddComponent<CampaignManager>();
        music = menuObj.AddComponent<MusicManager>();
        FxManager fx = menuObj.AddComponent<FxManager>();
        // SaveLoad's list was emptied in Load before this component exists.
        menuObj.AddComponent<SaveLoad>();
        picker.menu = menu;

        // Both builders read player, picker and music, so they run after those are made.
        BuildIsland(isle);
        BuildMenu(menu, campaign, fx);
    }

    void BuildIsland(IslandGenerator isle)
    {
        isle.material = new Material("Island");
        isle.physMaterial = new PhysicMaterial();
        // Octave sizes between x and y cells, scaled by z: a broad landmass and a rougher detail.
        isle.octaves = new[] { new Vector3(14f, 24f, 26f), new Vector3(4f, 7f, 5f) };
        isle.rockStepCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        isle.player = player;
        // Two themes, each with empty tree and rock arrays.
        isle.themes = new[]
        {
            new Theme { name = "Meadow", colorCheckA = new Color32(96, 160, 72, 255), colorCheckB = new Color32(84, 142, 64, 255), colorRock = new Color32(120, 112, 104, 255), trees = new GameObject[0], rocks = new GameObject[0] },
            new Theme { name = "Blight", colorCheckA = new Color32(92, 80, 112, 255), colorCheckB = new Color32(80, 70, 100, 255), colorRock = new Color32(60, 56, 64, 255), trees = new GameObject[0], rocks = new GameObject[0] },
        };

        // Index 0 is plain daytime; index 5 is rerolled where an obelisk stands.
        var envs = new List<IsleEnvironment>();
        foreach (var (name, hazard, fog) in new[]
        {
            ("Daytime", IsleEnvironment.eHazard.None, new Color(0.7f, 0.8f, 0.9f)),
            ("Dusk", IsleEnvironment.eHazard.None, new Color(0.8f, 0.5f, 0.4f)),
            ("Earthquake", IsleEnvironment.eHazard.Earthquake, new Color(0.6f, 0.5f, 0.4f)),
            ("Storm", IsleEnvironment.eHazard.Lightning, new Color(0.3f, 0.3f, 0.4f)),
            ("Mire", IsleEnvironment.eHazard.EnergyDrain, new Color(0.4f, 0.3f, 0.5f)),
            ("Night", IsleEnvironment.eHazard.None, new Color(0.05f, 0.05f, 0.15f)),
        })
        {
            // Each environment gets its own material named after it.
            var env = new IsleEnvironment { name = name, hazard = hazard, fogColor = fog, landscapeMtl = new Material(name) };
            // The environment object is a child of World, so the world report lists it.
            env.environment = Obj("Environment " + name, isle.gameObject);
            // Only the earthquake, lightning and energy-drain hazards get clips. Every other sound
            // field stays null.
            if (hazard == IsleEnvironment.eHazard.Earthquake)
            {
                env.sfxEventPrimary = Clip("quake", 4f);
                env.sfxEventSecondary = Clip("rumble", 2f);
            }
            else if (hazard == IsleEnvironment.eHazard.Lightning)
            {
                env.sfxEventPrimary = Clip("thunder", 3f);
                env.sfxAmbientLoop = Clip("rain", 10f);
            }
            else if (hazard == IsleEnvironment.eHazard.EnergyDrain)
                env.sfxAmbientLoop = Clip("wind", 10f);
            envs.Add(env);
        }
        isle.environments = envs.ToArray();

        GameObject watchman = Template("Watchman");
        // The eye is placed 3 units above the watchman's root.
        watchman.AddComponent<Watchman>().eyeTransform = Obj("Eye", watchman, 3f).transform;
        isle.watchman = watchman;
        isle.hunter = Template("Hunter");
        isle.hound = Template("Hound");
        isle.totemShadow = Template("Player Stand");
        isle.cairn = Template("Cairn");

        // One plant serves sapling, tree and totem; its animation shows the stage.
        GameObject plant = Template("Plant");
        PickableObject pick = plant.AddComponent<PickableObject>();
        pick.type = PickableObject.ePickableType.Totem;
        pick.highlightObj = Obj("Highlight", plant);
        // A box 0.6 wide and 2 tall, centred 1 up, spans y 0 to 2, so its base rests on the
        // plant's origin.
        BoxCollider box = plant.AddComponent<BoxCollider>();
        box.center = new Vector3(0f, 1f, 0f);
        box.size = new Vector3(0.6f, 2f, 0.6f);
        // The Animator goes on before AnimatorAccessor, which declares it as required.
        plant.AddComponent<Animator>();
        plant.AddComponent<AnimatorAccessor>();
        plant.AddComponent<FacePlayer>();
        isle.totem = plant;

        GameObject obelisk = Template("Obelisk");
        PickableObject stone = obelisk.AddComponent<PickableObject>();
        stone.type = PickableObject.ePickableType.Obelisk;
        stone.highlightObj = Obj("Glow", obelisk);
        isle.obelisk = obelisk;

        GameObject ripple = Template("Threshold Ripple");
        ParticleSystem.MainModule main = ripple.AddComponent<ParticleSystem>().main;
        // A 0.5 second burst with no loop stops playing, which lets vfxOneShot hand it back.
        main.loop = false;
        main.duration = 0.5f;
        ripple.AddComponent<vfxOneShot>();
        isle.fxThresholdRipple = ripple;
    }

    void BuildMenu(MenuManager menu, CampaignManager campaign, FxManager fx)
    {
        menu.isle = isle;
        menu.player = player;
        menu.playerPicker = picker;
        menu.campaign = campaign;
        menu.music = music;
        menu.fx = fx;
        menu.orbitCam = Obj("Orbit Camera");
        // The zoom camera is a child of the orbit camera and follows it.
        menu.zoomCam = Obj("Zoom Camera", menu.orbitCam);
        menu.tutorialObj = Obj("Tutorial Screen");

        GameObject hint = Obj("Hint");
        Hint3D hint3D = hint.AddComponent<Hint3D>();
        hint3D.messageText = Obj("Message", hint).AddComponent<TextMeshPro>();
        // The Give and Take labels sit 0.3 and 0.5 below the message.
        hint3D.buttonTextGive = Obj("Give", hint, -0.3f).AddComponent<TextMeshPro>();
        hint3D.buttonTextTake = Obj("Take", hint, -0.5f).AddComponent<TextMeshPro>();
        hint3D.sprites = new[] { Obj("Backdrop", hint).AddComponent<SpriteRenderer>() };
        menu.messageTemplate = hint;

        GameObject sfx = Template("Sfx");
        sfx.AddComponent<AudioSource>();
        sfx.AddComponent<sfxOneShot>();
        menu.sfxTemplate = sfx;

        GameObject attract = Obj("Attract Video");
        VideoPlayer video = attract.AddComponent<VideoPlayer>();
        video.clip = new VideoClip("attract", 1920, 1080, 29.0);
        VideoSurface surface = attract.AddComponent<VideoSurface>();
        surface.player = video;
        surface.image = attract.AddComponent<RawImage>();
        // Left inactive, so no script on it wakes at EndScene and the screen report skips it.
        attract.SetActive(false);
        menu.AttractVideo = attract;

        // Twelve tips in TutorialMessage.eTip order: GuiTutorial casts the stage to the tip.
        string[] tips =
        {
            "You cannot move. You can only look, feed and drain.",
            "Move the mouse to look around the island.",
            "Look for the watchman on the highest ground.",
            "Your energy is shown by the pips in the corner.",
            "Aim at a flat tile to target it.",
            "Hold the left button to feed energy into a tile.",
            "Hold the right button to drain energy from a tile.",
            "Feed a plant to grow it: sapling, tree, totem.",
            "Keep feeding a totem to stack it higher.",
            "Aim at a totem and hold feed to move onto it.",
            "Climb up to the watchman and drain it to win.",
            "The hunt begins.",
        };
        menu.tutorials = new TutorialMessage[tips.Length];
        for (int i = 0; i < tips.Length; i++)
            menu.tutorials[i] = new TutorialMessage { tip = (TutorialMessage.eTip)i, str = tips[i] };
        // Runs after every menu field set above, so only the unset art, sound and style fields are
        // filled.
        Placeholders(menu);

        campaign.iconStyle = Style(Color.white);
        // The skill panel reads ladder 0 as drain, 1 as capacity and 2 as feed. Skill 0 of each is its
        // centre icon at the starting stat; five tiers follow.
        campaign.skillTree = new[]
        {
            Ladder(eSkill.Drain, "SKILL_DRAIN", 1f, 3f),
            Ladder(eSkill.Capacity, "SKILL_CAPACITY", 25f, 50f),
            Ladder(eSkill.Feed, "SKILL_FEED", 1f, 2f),
        };

        music.src0 = menu.gameObject.AddComponent<AudioSource>();
        // Two separate AudioSources, one for each music source field.
        music.src1 = menu.gameObject.AddComponent<AudioSource>();
        music.mixer = new AudioMixer { name = "Mixer" };
        music.trackTitle = Clip("title theme", 180f);
        music.trackFailure = Clip("failure", 12f);
        music.trackSuccess = Clip("success", 90f);
        // Three gameplay tracks, each four minutes long.
        music.tracksMisc = new[] { Clip("gameplay 1", 240f), Clip("gameplay 2", 240f), Clip("gameplay 3", 240f) };

        GameObject surge = Template("Energy Surge");
        surge.AddComponent<ParticleSystem>();
        surge.AddComponent<ParticleAttractor>();
        // A single effect template.
        fx.templateFx = new[] { surge };
        fx.menu = menu;
    }

    /// <summary>
    /// Six skills per ladder. Cost goes 0, 2, up to 10, and value rises in even steps from start at
    /// skill 0 to top at skill 5. Capacity gives 25, 30, 35, 40, 45, 50, and drain gives 1, 1.4,
    /// 1.8, 2.2, 2.6, 3.
    /// </summary>
    static SkillLadder Ladder(eSkill type, string name, float start, float top)
    {
        var ladder = new SkillLadder { skills = new Skill[6] };
        for (int i = 0; i < 6; i++)
            ladder.skills[i] = new Skill { name = name, type = type, cost = i * 2, value = start + (top - start) * i / 5f };
        return ladder;
    }
}
