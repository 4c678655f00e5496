/*
 * Boots scenes through Boot and steps them with Play, which takes a duration string or a click,
 * then checks clothing, abilities, music and sound effects, the object pooler, time scaling,
 * popups, stats, decibel conversion, colour schemes, debug styles and lifecycle events. Objects
 * handed back to the pooler are parented under its transform, so several facts compare a parent
 * with Pool to show an object was returned. Timed checks usually straddle a deadline, with one
 * Play just before it and one just after. The stat and decibel facts boot nothing, and the time
 * and colour facts check the no-instance case before booting.
 */
using System.Collections.Generic;
using System.Linq;
using ELRITRA.PoolingSystem;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

// Jobs 16-21 (clothes, abilities, audio, pooling, time, popups and debug), then the rules they rest on.
public class SystemTests : GameTest
{
    /// <summary>
    /// Returned objects end up under the pooler's own transform, so comparing a parent with this
    /// shows the object went back to the pool.
    /// </summary>
    static Transform Pool => ObjectPooler.instance.transform;

    /// <summary>
    /// GetComponentsInChildren skips inactive objects by default, so a player that was returned and
    /// deactivated drops out of this list.
    /// </summary>
    static List<AudioSource> Players() => MusicManager.instance.GetComponentsInChildren<AudioSource>().ToList();

    [Fact]
    public void ClothesFollowTheSkeletonAndDropItemsFallOffTheHitBone()
    {
        Boot("Survival");
        // The scene runs long enough for the player to spawn dressed.
        Play("0.6");
        var player = Actor.PLAYER;
        var worn = player.clothes.clothes;
        var bones = player.anim.skeleton;
        var shirt = worn[1].obj;
        // Index 0 is the head slot and index 1 the torso slot, as the removals below confirm.
        Assert.Equal(new[] { "Hair", "Shirt", "Pants" }, worn.Select(c => c.item.name));
        var skin = shirt.GetComponent<SkinnedMeshRenderer>();
        // The shirt's renderer is bound to the actor's own skeleton bones, with the hips as root,
        // so it deforms with the player.
        Assert.Equal(new[] { bones[HumanBodyBones.Hips], bones[HumanBodyBones.Spine], bones[HumanBodyBones.Chest] }, skin.bones);
        Assert.Same(bones[HumanBodyBones.Hips], skin.rootBone);

        player.clothes.ChangeClothes(ClothingManager.instance.clothes[1]);
        Play("0.02");
        // Unity's overloaded == reports a destroyed object as null, so this shows the old shirt
        // was destroyed after the short step.
        Assert.True(shirt == null);
        Assert.Equal("JacketRed", worn[1].obj.GetComponent<SkinnedMeshRenderer>().sharedMaterials[0].name);
        // Passing true puts the default shirt back on the torso, while the head removal without it
        // leaves that slot empty.
        player.clothes.RemoveClothes(ClothingSlot.torso, true);
        Assert.Equal("Shirt", worn[1].item.name);
        player.clothes.RemoveClothes(ClothingSlot.head);
        Assert.True(worn[0].item == null && worn[0].obj == null);

        Play("2");
        var enemy = GameModeBase.enemies[0];
        var head = enemy.anim.skeleton[HumanBodyBones.Head];
        // The hat is worn on the enemy's head bone as a kinematic trigger until a hit on that bone
        // knocks it off.
        var hat = ObjectPooler.GetFromPool(EngineHost.Prefab(() =>
        {
            var go = new GameObject("Hat");
            go.AddComponent<Rigidbody>().isKinematic = true;
            go.AddComponent<CapsuleCollider>().isTrigger = true;
            go.AddComponent<ClothDropItem>();
            return go;
        }), head.position + Vector3.up * 0.2f, Quaternion.identity, head).GetComponent<ClothDropItem>();
        // A hit on the bone carrying the ClothDropItem detaches it, makes it a solid physical body
        // and launches it; a forward direction gives the z velocity of 5 checked below.
        enemy.health.ApplyDamage(new DamageData { amount = 1, attacker = player, direction = Vector3.forward, point = head.position,
            hitBone = head.GetComponent<BodyBone>() });
        Assert.Null(hat.transform.parent);
        Assert.False(hat.body.isKinematic || hat.coll.isTrigger);
        Assert.Equal(5f, hat.body.linearVelocity.z, 3);
        // The dropped item stays out for about ten seconds: still active at 9.9 s, back in the
        // pool with kinematic trigger settings restored by 10.1 s.
        Play("9.9");
        Assert.True(hat.gameObject.activeSelf);
        Play("0.2");
        Assert.Equal(Pool, hat.transform.parent);
        Assert.True(hat.body.isKinematic && hat.coll.isTrigger);

        // A one-vertex cape at height 1 lets the simulated vertex be picked out of everything
        // drawn in a frame.
        var cape = Object.Instantiate(EngineHost.Prefab(() =>
        {
            var c = new GameObject("Cape").AddComponent<SkinnedMeshRenderer>();
            c.sharedMesh = new Mesh { vertices = new[] { Vector3.up } };
            c.sharedMaterials = new[] { new Material() };
            c.gameObject.AddComponent<ClothSim>().skin = c;
            return c;
        }));
        // Drawn steps one short frame and returns the height of the first world vertex of the only
        // drawn mesh with a single vertex, which is the cape.
        float Drawn() { Play("0.02"); return Graphics.drawnThisFrame.Single(d => d.mesh.vertices.Length == 1).worldVertices[0].y; }
        // The drawn height reads 0.02, then 1, then 1.02 once the source vertex moves to height 2,
        // so the drawn vertex does not jump to the new source height at once.
        Assert.Equal(0.02f, Drawn(), 4);
        Assert.Equal(1f, Drawn(), 4);
        cape.sharedMesh.vertices = new[] { Vector3.up * 2 };
        Assert.Equal(1.02f, Drawn(), 4);
    }

    [Fact]
    public void AbilityStacksReachTheMaxHealthStat()
    {
        Boot("Freeroam");
        Play("0.1");
        var abilities = Actor.PLAYER.abilities;
        var stat = Actor.PLAYER.stats.maxHealth;
        var seen = new List<(int, int)>();
        // The handler receives the stack count before and after each change.
        abilities.onAbilityStackChange += (a, from, to) => seen.Add((from, to));
        var tough = ScriptableObject.CreateInstance<AbilityData>();
        tough.effects.Add(new MaxHealthEnchanceAbility { amount = 10 });
        abilities.AddAbility(tough);
        abilities.AddAbility(tough);
        abilities.RemoveAbility(tough);
        // Adding twice and removing once moves the stacks 0 to 1, 1 to 2 and 2 to 1.
        Assert.Equal(new[] { (0, 1), (1, 2), (2, 1) }, seen);
        // Each stack adds 10 to a base of 100: one stack gives 110, and two more adds give three
        // stacks and 130.
        Assert.Equal(110f, stat.currentValue);
        abilities.AddAbility(tough);
        abilities.AddAbility(tough);
        Assert.Equal(130f, stat.currentValue);
        // Three removals bring the stacks back to zero, the stat back to 100 and the ability off
        // the list.
        for (int i = 0; i < 3; i++) abilities.RemoveAbility(tough);
        Assert.Equal(100f, stat.currentValue);
        Assert.Empty(abilities.list);
    }

    [Fact]
    public void MusicFadesBetweenPooledPlayersAndSoundsAreOneShots()
    {
        Boot("MainMenu");
        var menu = Assert.Single(Players());
        Assert.Equal("MenuTheme", menu.clip.name);
        Assert.True(menu.isPlaying);

        // The fight theme gets a second player while the menu player fades out: about half volume
        // at 0.5 s, deactivated and pooled by 1.1 s.
        MusicManager.PlayFightTheme();
        var fight = Players().Single(s => s != menu);
        Assert.StartsWith("FightTheme", fight.clip.name);
        Play("0.5");
        Assert.InRange(menu.volume, 0.4f, 0.6f);
        Play("0.6");
        Assert.False(menu.gameObject.activeSelf);
        Assert.Equal(Pool, menu.transform.parent);

        // The volume moves gradually: between 0.55 and 0.65 after 0.4 s, and exactly 0.25 after
        // 0.9 s.
        MusicManager.ChangeVolume(0.25f);
        Play("0.4");
        Assert.InRange(fight.volume, 0.55f, 0.65f);
        Play("0.5");
        Assert.Equal(0.25f, fight.volume);

        // A volume change still under way gives way to the fade-out.
        MusicManager.ChangeVolume(1f);
        MusicManager.PlayMenuTheme();
        // The menu theme gets the same pooled player object back.
        Assert.Same(menu, Players().Single(s => s != fight));
        Play("0.4");
        Assert.Equal(Pool, fight.transform.parent);

        var mixer = MusicManager.instance.audioMixer;
        // At half time scale the mixer's sfx.pitch parameter settles near 0.5 within a second.
        Time.timeScale = 0.5f;
        Play("1");
        Assert.True(mixer.GetFloat("sfx.pitch", out var pitch));
        Assert.InRange(pitch, 0.5f, 0.51f);
        Time.timeScale = 1f;

        var at = new Vector3(1, 0, 2);
        // Each hit sound is a pooled one-shot placed at the given point with its pitch drawn
        // between minPitch and maxPitch; it is back in the pool between 0.38 s and 0.42 s.
        SFXOneShotters.PlayHitSFX(at);
        var hit = SFXOneShotters.instance.GetComponentInChildren<SFXOneShot>();
        Assert.Equal(at, hit.transform.position);
        Assert.InRange(hit.source.pitch, hit.minPitch, hit.maxPitch);
        Assert.True(hit.source.isPlaying);
        Play("0.38");
        Assert.True(hit.gameObject.activeSelf);
        Play("0.04");
        Assert.False(hit.gameObject.activeSelf);
        Assert.Equal(Pool, hit.transform.parent);

        // 44100 samples at 44100 Hz make a one-second clip; passing true gives a spatialBlend of
        // 1, and the one-shot is returned between 1.06 s and 1.12 s.
        SFXOneShotters.PlayCustomSFX(AudioClip.Create("Win", 44100, 1, 44100, false), true, at);
        var win = SFXOneShotters.instance.GetComponentInChildren<SFXOneShot>();
        Assert.Equal(("Win", 1f), (win.source.clip.name, win.source.spatialBlend));
        Play("1.06");
        Assert.True(win.gameObject.activeSelf);
        Play("0.06");
        Assert.False(win.gameObject.activeSelf);
    }

    [Fact]
    public void PoolerReusesTheOldestReturnedObjectAndTellsItsPoolables()
    {
        Boot("MainMenu");
        var prefab = SFXOneShotters.instance.sfxGruntVariants[0];
        var parent = SFXOneShotters.instance.transform;
        // Each fresh instance gets a PrefabReference recording the prefab it came from.
        var a = ObjectPooler.GetFromPool(prefab, Vector3.one, Quaternion.identity, parent);
        var b = ObjectPooler.GetFromPool(prefab, parent);
        Assert.NotSame(a, b);
        Assert.Same(prefab, a.GetComponent<PrefabReference>().prefab);
        Assert.True(a.activeSelf && a.GetComponent<AudioSource>().isPlaying);

        ObjectPooler.ReturnToPool(a);
        ObjectPooler.ReturnToPool(b);
        // Returning deactivates the object and stops its audio.
        Assert.False(a.activeSelf || a.GetComponent<AudioSource>().isPlaying);
        Assert.Equal(Pool, b.transform.parent);

        // a was returned before b, so a is handed out first, moved to the new position and playing
        // again.
        var again = ObjectPooler.GetFromPool(prefab, Vector3.up, Quaternion.identity, parent);
        Assert.Same(a, again);
        Assert.Equal(Vector3.up, a.transform.position);
        Assert.True(a.activeSelf && a.GetComponent<AudioSource>().isPlaying);

        GameObject got = null;
        // With b waiting in the pool the callback runs at once; with the pool empty the second
        // callback runs only after a step, with a playing instance.
        ObjectPooler.GetFromPoolAsync(prefab, Vector3.zero, Quaternion.identity, parent, go => got = go);
        Assert.Same(b, got);
        got = null;
        ObjectPooler.GetFromPoolAsync(prefab, Vector3.zero, Quaternion.identity, parent, go => got = go);
        Assert.Null(got);
        Play("0.02");
        Assert.NotNull(got);
        Assert.True(got.GetComponent<AudioSource>().isPlaying);

        // Everything handed out, including objects parented elsewhere, is deactivated and moved
        // under the pooler.
        ObjectPooler.PoolEverything();
        Assert.All(new[] { a, b, got }, go => Assert.True(!go.activeSelf && go.transform.parent == Pool));
    }

    [Fact]
    public void SlowMotionRestoresAfterItsRealDurationAndPauseStopsTime()
    {
        Boot("MainMenu");
        // fixedDeltaTime scales with the time scale: 0.01 × 0.2 = 0.002. The slow motion still
        // holds at 0.96 s and has ended by 1.02 s.
        TimeManager.ChangeScale(0.2f, 1f);
        Assert.Equal(0.2f, Time.timeScale);
        Assert.Equal(0.002f, Time.fixedDeltaTime, 5);
        Play("0.96");
        Assert.Equal(0.2f, Time.timeScale);
        Play("0.06");
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(0.01f, Time.fixedDeltaTime, 5);

        // While paused Time.time does not advance; unpausing restores a scale of 1.
        GameModeBase.TogglePause(true);
        var paused = Time.time;
        Play("0.5");
        Assert.Equal(paused, Time.time);
        GameModeBase.TogglePause(false);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void PopupsShowTheirTextsAndFadeInUnscaledTime()
    {
        Boot("MainMenu");
        var group = WaitingWindow.instance.GetComponent<CanvasGroup>();
        // A zero time scale shows the popup fades run on unscaled time.
        Time.timeScale = 0f;
        // Without a duration the window appears at full alpha; with 0.5 it fades in, near half at
        // 0.24 s and full by 0.54 s.
        WaitingWindow.Show("Подождите", "Идёт загрузка");
        Assert.Equal(1f, group.alpha);
        WaitingWindow.Show("Подождите", "Идёт загрузка", 0.5f);
        Assert.True(Shows("WaitingWindow/Header: \"Подождите\""));
        Assert.True(Shows("WaitingWindow/Info: \"Идёт загрузка\""));
        Play("0.24");
        Assert.InRange(group.alpha, 0.45f, 0.55f);
        Play("0.3");
        Assert.Equal(1f, group.alpha);
        // The window is still active 0.3 s into a 0.5 s hide and gone by 0.6 s.
        WaitingWindow.Hide(0.5f);
        Play("0.3");
        Assert.True(WaitingWindow.instance.gameObject.activeSelf);
        Play("0.3");
        Assert.False(Shows("Подождите"));

        int confirmed = 0;
        // With no cancel text the Cancel button stays hidden; clicking Confirm runs the callback
        // once and closes the window.
        MessageWindow.Show("Ошибка", "Нет сети", "Ок", () => confirmed++);
        Assert.Equal(1f, MessageWindow.instance.GetComponent<CanvasGroup>().alpha);
        Assert.False(Shows("MessageWindow/Cancel"));
        Play("click Confirm");
        Assert.Equal(1, confirmed);
        Assert.False(Shows("Нет сети"));

        // A new UIScreen shows nothing until Show is called.
        var overlay = Object.Instantiate(EngineHost.Prefab(() =>
        {
            var go = new GameObject("Overlay", typeof(RectTransform));
            go.AddComponent<Canvas>();
            var hint = new GameObject("Hint", typeof(RectTransform)).AddComponent<UnityEngine.UI.Text>();
            hint.text = "Hint";
            hint.transform.SetParent(go.transform);
            return go.AddComponent<UIScreen>();
        }));
        Assert.False(Shows("Hint"));
        overlay.Show();
        Assert.True(Shows("Overlay(Clone)/Hint: \"Hint\""));
    }

    [Fact]
    public void PoolerRegistersOnceDestroysUnreferencedAndDestroysActive()
    {
        Boot("MainMenu");
        var prefab = SFXOneShotters.instance.sfxGruntVariants[0];
        var spare = new GameObject("Spare");
        var other = new GameObject("Other");
        // Repeated registrations of one object, including duplicates within a single array, go in
        // once, so spare and then other come out and a third request builds a new object.
        ObjectPooler.RegisterObject(prefab, spare);
        ObjectPooler.RegisterObject(prefab, spare);
        ObjectPooler.RegisterObjects(prefab, new[] { other, other, spare });
        Assert.Same(spare, ObjectPooler.GetFromPool(prefab));
        Assert.Same(other, ObjectPooler.GetFromPool(prefab));
        Assert.NotSame(spare, ObjectPooler.GetFromPool(prefab));

        // An object without a PrefabReference is destroyed rather than pooled.
        var loose = new GameObject("Loose");
        ObjectPooler.ReturnToPool(loose);
        Play("0.02");
        Assert.True(loose == null);

        // Objects handed out are destroyed; afterwards the pooler still supplies new objects.
        ObjectPooler.DestroyActiveObjects();
        Play("0.02");
        Assert.True(spare == null);
        Assert.True(other == null);
        ObjectPooler.PoolEverything();
        Assert.True(ObjectPooler.GetFromPool(prefab) != null);
    }

    [Fact]
    public void StatIsBasePlusFlatTimesScale()
    {
        // Flat mods apply before scale mods: (100 + 20) × 1.5 = 180; clearing the mods and
        // updating leaves the base of 100.
        var stat = new ActorStat(100);
        stat.flatMods.Add(x => x + 20);
        stat.scaleMods.Add(x => x * 1.5f);
        stat.Update();
        Assert.Equal(180f, stat.currentValue);
        stat.ClearMods();
        stat.Update();
        Assert.Equal(100f, stat.currentValue);
    }

    [Fact]
    public void AudioExtensionsConvertVolumeAndDecibels()
    {
        // 20 × log10(0.25) is about -12.04; volumes above 1 give 0 dB, zero gives -144 dB, -6 dB
        // gives about 0.501, and gains above 0 dB give a volume of 1.
        Assert.Equal(-12.04f, 0.25f.VolumeToDecibel(), 2);
        Assert.Equal(0f, 2f.VolumeToDecibel());
        Assert.Equal(-144f, 0f.VolumeToDecibel());
        Assert.Equal(0.501f, (-6f).DecibelToVolume(), 3);
        Assert.Equal(1f, 6f.DecibelToVolume());
    }

    [Fact]
    public void TimeManagerRestoresScaleOneWhenTheLastChangeEndsAndNeedsAnInstance()
    {
        // ChangeScale needs a booted TimeManager instance; UpdateScale runs without one and leaves
        // fixedDeltaTime at 0.01.
        Assert.Throws<System.NullReferenceException>(() => TimeManager.ChangeScale(0.5f, 1f));
        TimeManager.UpdateScale(0.5f);
        Assert.Equal(0.01f, Time.fixedDeltaTime, 5);

        Boot("MainMenu");
        // Overlapping changes keep a scale of 0.1 after the shorter change ends at 0.5 s, and a
        // scale of 1 returns only when the two-second change ends.
        TimeManager.ChangeScale(0.5f, 0.5f);
        TimeManager.ChangeScale(0.1f, 2f);
        Play("0.52");
        Assert.Equal(0.1f, Time.timeScale);
        Play("1.5");
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void ColorSchemeSwitchesTellsListenersAndFallsBackToDefaults()
    {
        // Before boot the default scheme is used; after boot the scene's ColorScheme asset is
        // current, and each ChangeScheme call raises OnSchemeChanged.
        Assert.Equal(Color.green, ColorSchemeManager.scheme.ally);
        Boot("MainMenu");
        Assert.Equal("ColorScheme", ColorSchemeManager.scheme.name);
        int told = 0;
        ColorSchemeManager.OnSchemeChanged += () => told++;
        var night = ScriptableObject.CreateInstance<ColorScheme>();
        ColorSchemeManager.ChangeScheme(night);
        Assert.Same(night, ColorSchemeManager.scheme);
        Assert.Equal(1, told);

        // Clearing the current scheme falls back to the defaults, with green for allies and red
        // for team 1.
        ColorSchemeManager.instance.currentSceme = null;
        Assert.Equal(Color.green, ColorSchemeManager.scheme.ally);
        Assert.Equal(Color.red, ColorSchemeManager.scheme.teamColor[1]);
    }

    [Fact]
    public void DebugManagerFindsStylesByNameAndCachesOneTexturePerColour()
    {
        Boot("Survival");
        Play("3");
        // Styles are found by name, CenteredLabel uses the cached black texture, and an unknown
        // name falls back to GUI.skin.label.
        var centered = DebugManager.GetGUIStyle("CenteredLabel");
        Assert.Equal("CenteredLabel", centered.name);
        Assert.Same(DebugManager.GetColorTexture(Color.black), centered.normal.background);
        Assert.Same(GUI.skin.label, DebugManager.GetGUIStyle("Missing"));
        var black = DebugManager.GetColorTexture(Color.black);
        // Equal colours share one cached texture whose pixel holds that colour.
        Assert.Same(black, DebugManager.GetColorTexture(new Color(0, 0, 0)));
        Assert.Equal(Color.black, black.GetPixel(0, 0));
        Assert.Equal(Color.red, DebugManager.GetColorTexture(Color.red).GetPixel(0, 0));
    }

    [Fact]
    public void EventExposerRaisesEachEventWithItsMessage()
    {
        Boot("MainMenu");
        var seen = new List<string>();
        var prefab = EngineHost.Prefab(() =>
        {
            var e = new GameObject("Exposer").AddComponent<MonobehaviourEventExposer>();
            // Each event gets a persistent listener recording its name, so the list shows the
            // order Unity raises awake, enable, start, disable and destroy.
            UnityEvent On(string name) { var ev = new UnityEvent(); ev.AddPersistentListener(() => seen.Add(name)); return ev; }
            (e.onAwake, e.onEnable, e.onStart, e.onDisable, e.onDestroy) = (On("awake"), On("enable"), On("start"), On("disable"), On("destroy"));
            return e.gameObject;
        });
        var go = Object.Instantiate(prefab);
        Play("0.02");
        go.SetActive(false);
        Object.Destroy(go);
        Play("0.02");
        Assert.Equal(new[] { "awake", "enable", "start", "disable", "destroy" }, seen);
    }
}
