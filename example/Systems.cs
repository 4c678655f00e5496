// The SYSTEMS prefab (Resources "SYSTEMS"): the managers, views, HUD and main camera that Bootstrap
// keeps across scenes, as its Unity prefab would hold them.
using System.Linq;
using ELRITRA.PoolingSystem;
using ELRITRA.Utils;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.UI;
using static Build;

static partial class Scenes
{
    public static GameObject BuildSystems()
    {
        var root = new GameObject("SYSTEMS");
        var mixer = new AudioMixer { name = "Mixer" };
        foreach (var p in new[] { "sfx.volume", "music.volume" }) mixer.SetFloat(p, 0f);
        mixer.SetFloat("sfx.pitch", 1f);

        Set(Add<ObjectPooler>(root, "ObjectPooler"), "defaultCapacity", 10);
        Add<GameManager>(root, "GameManager");

        // Views register themselves with the ViewManager as they wake.
        var views = Obj(root, "ViewManager");
        views.AddComponent<ViewManager>();
        UnityAction showSettings = () => ViewManager.Show<SettingsView>();

        var menu = Faded<MainMenuView>(views, "MainMenuView");
        menu.levels = new[] { 3, 4, 5, 0 }.Select(i => new SceneInfo { sceneIndex = i }).ToArray();
        Btn(menu.gameObject, "Start", "Start", menu.StartGame);
        menu.continueButton = Btn(menu.gameObject, "Continue", "Continue", menu.ContinueGame);
        Btn(menu.gameObject, "Settings", "Settings", showSettings);
        Btn(menu.gameObject, "Quit", "Quit", menu.QuitGame);

        var settings = Faded<SettingsView>(views, "SettingsView");
        settings.audioMixer = mixer;
        var tabs = Add<TabUIGroup>(settings.gameObject, "Tabs");
        tabs.tabs = new[] { Btn(tabs.gameObject, "AudioTab", "Audio"), Btn(tabs.gameObject, "ControlsTab", "Controls") };
        tabs.pages = new[] { UI(settings.gameObject, "AudioPage"), UI(settings.gameObject, "ControlsPage") };
        Label(tabs.pages[1], "Title", "Controls");
        settings.sfxVolumeSlider = SliderElement(tabs.pages[0], "Sfx");
        settings.musicVolumeSlider = SliderElement(tabs.pages[0], "Music");

        // Continue resumes play and closes the menu itself, as the scene wires it.
        var pause = Faded<PauseMenuView>(views, "PauseMenuView");
        Btn(pause.gameObject, "Continue", "Continue", pause.Continue, pause.Hide);
        Btn(pause.gameObject, "Settings", "Settings", showSettings);
        Btn(pause.gameObject, "MainMenu", "Main menu", pause.MainMenu);

        // MessageWindow wires its own buttons when it wakes.
        var message = Faded<MessageWindow>(root, "MessageWindow");
        message.labelHeader = Label(message.gameObject, "Header", "");
        message.labelInfo = Label(message.gameObject, "Info", "");
        message.buttonConfirm = Btn(message.gameObject, "Confirm", "Confirm");
        message.buttonCancel = Btn(message.gameObject, "Cancel", "Cancel");

        var waiting = Faded<WaitingWindow>(root, "WaitingWindow");
        waiting.labelHeader = Label(waiting.gameObject, "Header", "");
        waiting.labelInfo = Label(waiting.gameObject, "Info", "");

        var loading = Panel(root, "LoadingWidget").AddComponent<LoadingWidget>();
        loading.sceneNameLabel = Label(loading.gameObject, "SceneName", "");
        loading.progressLabel = Label(loading.gameObject, "Progress", "");
        loading.progressFiller = Img(loading.gameObject, "Bar", 0f);

        Add<TimeManager>(root, "TimeManager");

        var music = Add<MusicManager>(root, "MusicManager");
        music.audioMixer = mixer;
        music.musicPlayerPrefab = Prefab(() =>
        {
            var source = new GameObject("MusicPlayer").AddComponent<AudioSource>();
            source.playOnAwake = false;
            source.loop = true;
            return source.gameObject;
        });
        music.mainMenuTheme = Clip("MenuTheme", 120f);
        music.fightThemes = new[] { Clip("FightTheme1", 120f), Clip("FightTheme2", 120f) };

        var sfx = Add<SFXOneShotters>(root, "SFXOneShotters");
        sfx.sfxUniversal = Sfx("UniversalSFX", 0.5f, false);
        sfx.sfxHitVariants = Variants("HitSFX", 0.3f);
        sfx.sfxSwingVariants = Variants("SwingSFX", 0.2f);
        sfx.sfxBlockVariants = Variants("BlockSFX", 0.3f);
        sfx.sfxGruntVariants = Variants("GruntSFX", 0.4f);
        sfx.sfxDeathVariants = Variants("DeathSFX", 0.8f);
        sfx.sfxFootstepVariants = Variants("FootstepSFX", 0.1f);

        var effects = Add<EffectOneShotters>(root, "EffectOneShotters");
        effects.hitReaction = Add<ParticleSystem>(effects.gameObject, "HitReaction");

        Add<ColorSchemeManager>(root, "ColorSchemeManager").currentSceme = Asset<ColorScheme>("ColorScheme");

        var debugSettings = Asset<DebugSettings>("DebugSettings");
        debugSettings.guiStyles = new[] { new GUIStyle { name = "CenteredLabel" } };
        Add<DebugManager>(root, "DebugManager").settings = debugSettings;

        // Base items are indexed by ClothingSlot: head, torso, legs.
        var clothing = Add<ClothingManager>(root, "ClothingManager");
        clothing.baseItems = new[] { Cloth("Hair", ClothingSlot.head, "Head"), Cloth("Shirt", ClothingSlot.torso, "Spine", "Chest"),
            Cloth("Pants", ClothingSlot.legs, "LeftUpperLeg", "RightUpperLeg") };
        var jacket = Cloth("Jacket", ClothingSlot.torso, "Spine", "Chest", "LeftUpperArm", "RightUpperArm");
        jacket.materialOverride = new[] { Mat("JacketRed") };
        clothing.clothes.AddRange(new[] { Cloth("Cap", ClothingSlot.head, "Head"), jacket });

        BuildCamera(root);
        BuildGameplayScreen(root);

        var end = Panel(root, "SlapFestEndscreen").AddComponent<SlapFestEndscreen>();
        end.titleLabel = Label(end.gameObject, "Title", "");
        end.tableRoot = (RectTransform)UI(end.gameObject, "Table").transform;
        end.replayButton = Btn(end.gameObject, "Replay", "Replay", end.Replay);
        end.quitButton = Btn(end.gameObject, "ExitToMenu", "Exit to menu", end.ExitToMenu);
        end.teamPrefab = Prefab(() =>
        {
            var card = UI(null, "TeamCard").AddComponent<EndscreenTeamCard>();
            card.placeLabel = Label(card.gameObject, "Place", "");
            card.scoreLabel = Label(card.gameObject, "Score", "");
            card.playerRoot = (RectTransform)UI(card.gameObject, "Players").transform;
            return card.gameObject;
        });
        end.cardPrefab = Prefab(() =>
        {
            var card = UI(null, "PlayerCard").AddComponent<EndscreenPlayerCard>();
            card.nameLabel = Label(card.gameObject, "Name", "");
            card.scoreLabel = Label(card.gameObject, "Score", "");
            return card.gameObject;
        });

        var subtitles = Faded<SubtitlePanel>(root, "SubtitlePanel");
        subtitles.labelSpeaker = Label(subtitles.gameObject, "Speaker", "");
        subtitles.labelText = Label(subtitles.gameObject, "Text", "");
        subtitles.continueHint = Label(subtitles.gameObject, "ContinueHint", "Space").gameObject;

        var mission = Faded<MissionTab>(root, "MissionTab");
        mission.labelHeader = Label(mission.gameObject, "Header", "");
        mission.labelObjective = Label(mission.gameObject, "Objective", "");
        return root;
    }

    // The main camera rides the follow point that CameraBehaviour moves, standing behind it where
    // Cinemachine's third-person follow would place it.
    static void BuildCamera(GameObject root)
    {
        var target = Obj(root, "CameraTarget");
        var camera = Add<Camera>(target, "Main Camera").gameObject;
        camera.tag = "MainCamera";
        camera.transform.localPosition = new Vector3(0f, 0.5f, -4f);
        camera.AddComponent<CinemachineCamera>().Follow = target.transform;
        camera.AddComponent<CinemachineThirdPersonFollow>().Damping = Vector3.one * 0.1f;
        var behaviour = camera.AddComponent<CameraBehaviour>();
        behaviour.hitImpulseListener = camera.AddComponent<CinemachineImpulseListener>();
        behaviour.knockoutImpulseListener = camera.AddComponent<CinemachineImpulseListener>();
        behaviour.hitImpulse = Add<CinemachineImpulseSource>(camera, "HitImpulse");
        behaviour.knockoutImpulse = Add<CinemachineImpulseSource>(camera, "KnockoutImpulse");
    }

    static void BuildGameplayScreen(GameObject root)
    {
        var hud = Panel(root, "GameplayScreen");
        hud.AddComponent<CinemachineExternalImpulseListener>();
        hud.AddComponent<GameplayScreen>();

        var status = Add<PlayerStatus>(hud, "PlayerStatus");
        status.healthBackground = Img(status.gameObject, "Background");
        status.healthDamage = Img(status.gameObject, "Damage", 0f);
        status.healthFiller = Img(status.gameObject, "Filler");
        status.healthFillerOutline = status.healthFiller.gameObject.AddComponent<Outline>();
        status.healthLabel = Label(status.gameObject, "Health", "");

        var timer = Add<GameTimer>(hud, "GameTimer");
        timer.label = timer.gameObject.AddComponent<Text>();
        timer.label.text = "2:00";

        var score = Add<SlapFestScoreWidget>(hud, "ScoreWidget");
        score.scoreLabel = Label(score.gameObject, "Score", "");
        var actions = Add<ActionListLayout>(score.gameObject, "Actions");
        actions.spacing = 4f;
        score.scoreItemsParent = actions.transform;
        score.scoreItemPrefab = Prefab(() =>
        {
            var item = UI(null, "ScoreItem").AddComponent<ScoreItem>();
            item.background = item.gameObject.AddComponent<Image>();
            item.label = Label(item.gameObject, "Label", "");
            return item.gameObject;
        });

        var players = Add<PlayersWidget>(hud, "PlayersWidget");
        players.cardHolder = UI(players.gameObject, "Cards").transform;
        players.cardPrefab = Prefab(() =>
        {
            var card = UI(null, "PlayerCard").AddComponent<SlapFestPlayerCard>();
            var go = card.gameObject;
            card.canvasGroup = go.AddComponent<CanvasGroup>();
            card.healthBackground = Img(go, "HealthBackground");
            card.healthFiller = Img(go, "HealthFiller");
            card.healthOutline = Img(go, "HealthOutline");
            card.playerNameLabel = Label(go, "Name", "");
            card.playerScoreLabel = Label(go, "Score", "");
            card.crown = Img(go, "Crown");
            return go;
        });

        Add<ParryWidget>(hud, "ParryWidget").notificationPrefab = Prefab(() =>
        {
            var go = UI(null, "ParryNotification");
            go.AddComponent<CanvasGroup>();
            go.AddComponent<ParryNotification>();
            Label(go, "Label", "Parry");
            return go;
        });

        // The damage image is both the flash's fill and its colour.
        Add<HealthTagManager>(hud, "HealthTags").tagPrefab = Prefab(() =>
        {
            var tag = UI(null, "HealthTag").AddComponent<ActorHealthTag>();
            Img(tag.gameObject, "Background");
            tag.damage = tag.damageColor = Img(tag.gameObject, "Damage", 0f);
            tag.filler = Img(tag.gameObject, "Filler");
            return tag.gameObject;
        });
    }

    // A view or a fading popup: its own Canvas, GraphicRaycaster and CanvasGroup.
    static T Faded<T>(GameObject parent, string name) where T : MonoBehaviour
    {
        var go = Panel(parent, name);
        go.AddComponent<CanvasGroup>();
        return go.AddComponent<T>();
    }

    // The Slider sits on the element's own object, named for the `slide` command.
    static FloatSliderElement SliderElement(GameObject parent, string name)
    {
        var go = UI(parent, name);
        var element = go.AddComponent<FloatSliderElement>();
        element.slider = go.AddComponent<Slider>();
        element.nameLabel = Label(go, "Name", name);
        element.valueLabel = Label(go, "Value", "");
        element.resetButton = Btn(go, name + "Reset", "Reset");
        return element;
    }

    // A pooled one-shot sound; a variant plays its own clip, the universal one whatever it is given.
    static GameObject Sfx(string name, float seconds, bool variant = true) => Prefab(() =>
    {
        var source = new GameObject(name).AddComponent<AudioSource>();
        source.clip = Clip(name, seconds);
        source.playOnAwake = false;
        source.gameObject.AddComponent<SFXOneShot>().clips = variant ? new[] { source.clip } : new AudioClip[0];
        return source.gameObject;
    });

    static GameObject[] Variants(string name, float seconds)
        => new[] { Sfx(name + "1", seconds), Sfx(name + "2", seconds) };

    // A clothing item: a skinned prefab whose bones, under Hips, carry the actor skeleton's names.
    static ClothingData Cloth(string name, ClothingSlot slot, params string[] bones)
    {
        var data = Asset<ClothingData>(name);
        data.materialOverride = new Material[0];
        data.reference = Prefab(() =>
        {
            var go = new GameObject(name);
            var skin = go.AddComponent<SkinnedMeshRenderer>();
            var hips = Obj(go, "Hips").transform;
            skin.rootBone = hips;
            skin.bones = bones.Select(b => Obj(hips.gameObject, b).transform).Prepend(hips).ToArray();
            skin.sharedMesh = new Mesh { name = name };
            skin.sharedMaterials = new[] { Mat(name) };
            var reference = go.AddComponent<ClothingReference>();
            reference.slot = slot;
            reference.prefab = go;
            return go;
        }).GetComponent<ClothingReference>();
        return data;
    }
}
