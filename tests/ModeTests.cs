/*
 * Plays whole game modes and checks their flow: a SlapFest round from entry through fight to the
 * end screen and replay, the pause menu's exit to the main menu, Survival waves and slow motion,
 * Freeroam physics, the scripted TestMission, and SlapFest's scoring and leaderboard. Start seeds
 * Unity's random generator right before boot. Mode state is read through GameModeBase's static
 * members, imported with using static, and through the screen's text lines.
 */
using System.Collections.Generic;
using System.Linq;
using ELRITRA.PoolingSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static GameModeBase;

public class ModeTests : GameTest
{
    /// <summary>
    /// The first root object of that name in the active scene; throws if there is none.
    /// </summary>
    static GameObject Root(string name) => SceneManager.GetActiveScene().GetRootGameObjects().First(g => g.name == name);

    /// <summary>
    /// The player card whose name label matches the actor's name.
    /// </summary>
    static SlapFestPlayerCard Card(Actor actor) =>
        Find<PlayersWidget>().GetComponentsInChildren<SlapFestPlayerCard>().First(c => c.playerNameLabel.text == actor.name);

    static AudioSource Music => MusicManager.instance.GetComponentInChildren<AudioSource>();

    static void Start(string scene, string wait)
    {
        Random.InitState(1);
        Boot(scene);
        Play(wait);
    }

    [Fact]
    public void SlapFestRoundScoresAndEndsOnTheEndScreen()
    {
        // At 0.5 s the round is still in entry: every actor stands on a spawn point, the player is
        // on team 0, and each enemy is on team 1 wearing one or two items.
        Start("SlapFest", "0.5");
        var gm = Find<SlapFestGM>();
        Assert.Equal(GameModeState.entry, gameState);
        Assert.Equal(gm.maxActors, actors.Count);
        Assert.All(actors, a => Assert.Contains(gm.spawns, s => Vector3.Distance(s.position, a.transform.position) < 0.01f));
        Assert.Equal(0, Actor.PLAYER.team);
        Assert.All(enemies, e => { Assert.Equal(1, e.team); Assert.InRange(e.clothes.clothes.Count(c => c.item != null), 1, 2); });

        // Once the fight starts the timer reads 1:59 and the fight music plays.
        Play("0.6");
        Assert.Equal(GameModeState.fight, gameState);
        Assert.Equal("1:59", GameTimer.Instance.label.text);
        Assert.StartsWith("FightTheme", Music.clip.name);

        // One hit scores 15 points; this shows as a score item, on the score widget and on the
        // player's card, which gets the crown.
        Play("0.5", "Mouse0", "0.5");
        Assert.True(Shows("ScoreItem(Clone)/Label: \"Удар +15\""));
        Assert.True(Shows("ScoreWidget/Score: \"15 pts\""));
        Assert.Equal("15 pts", Card(Actor.PLAYER).playerScoreLabel.text);
        Assert.True(Card(Actor.PLAYER).crown.enabled);

        // After 109 s more the timer label is sampled for 1 s and must scale above 1.1 at some
        // point; 9.5 s later the round has ended and the timer is hidden.
        Play("109");
        var scales = new List<float>();
        for (int i = 0; i < 50; i++) { Play("0.02"); scales.Add(GameTimer.Instance.label.rectTransform.localScale.x); }
        Assert.Contains(scales, s => s > 1.1f);
        Play("9.5");
        Assert.Equal(GameModeState.end, gameState);
        Assert.False(GameTimer.Instance.gameObject.activeSelf);

        Play("1");
        // Team 1 leads, so the end screen shows the defeat title and the lose sound plays.
        Assert.Equal(1, SlapFestGM.sortedTeams[0].id);
        Assert.True(Shows("SlapFestEndscreen/Title: \"Поражение\""));
        Assert.Contains(SFXOneShotters.instance.GetComponentsInChildren<AudioSource>(), s => s.clip.name == "LoseSFX" && s.isPlaying);
        Play("3");
        // Three seconds on, the music has been turned down to 0.25.
        Assert.Equal(0.25f, Music.volume);
        var places = new[] { "Первый", "Второй" };
        // Expected table rows: for each team in order, its place label and score, then each of its
        // actors' name and score, all formatted with N0 group separators.
        var rows = SlapFestGM.sortedTeams.SelectMany((t, i) => new[] { $"Place: \"{places[i]}\"", $"Score: \"{t.GetTeamScore():N0} pts\"" }
            .Concat(t.actorScore.SelectMany(p => new[] { $"Name: \"{p.Key.name}\"", $"Score: \"{p.Value.totalScore:N0} pts\"" })));
        // Compares the text after the last slash of each Table line.
        Assert.Equal(rows, Screen().Where(l => l.Contains("Table/")).Select(l => l.Substring(l.LastIndexOf('/') + 1)));
        Assert.Equal(2, SlapFestGM.sortedTeams.Length);
        // Replay reloads SlapFest into entry with no sorted teams, zeroed actor scores and no end
        // screen.
        Play("click Replay", "0.5");
        Assert.Equal("SlapFest", SceneManager.GetActiveScene().name);
        Assert.Equal(GameModeState.entry, gameState);
        Assert.Empty(SlapFestGM.sortedTeams);
        Assert.All(SlapFestGM.actorScore.Values, s => Assert.Equal(0, s.totalScore));
        Assert.False(Shows("SlapFestEndscreen"));
        // The old round's actors went with their scene; their health tags went with them.
        Assert.Equal(actors.OrderBy(a => a.name), Find<HealthTagManager>().trackers.Select(t => t.actor).OrderBy(a => a.name));
    }

    [Fact]
    public void PauseMenuStopsTheRoundAndLeadsBackToTheMainMenu()
    {
        // Pausing sets time scale 0 and the timer text holds still for 2 s; Escape resumes, and
        // 1.1 s later the timer has moved.
        Start("SlapFest", "1.1");
        var timer = GameTimer.Instance.label;
        Play("Escape");
        Assert.IsType<PauseMenuView>(ViewManager.GetCurrentView());
        Assert.Equal(0f, Time.timeScale);
        var paused = timer.text;
        Play("2");
        Assert.Equal(paused, timer.text);
        Play("Escape", "1.1");
        Assert.Null(ViewManager.GetCurrentView());
        Assert.Equal(1f, Time.timeScale);
        Assert.NotEqual(paused, timer.text);

        // Continue closes the pause menu and restores normal time.
        Play("Escape", "click Continue", "0.2");
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Shows("PauseMenuView"));

        // Continue hides the view behind ViewManager's back: the next Escape closes it there, one more opens it.
        var spawned = actors.Select(a => a.gameObject).ToList();
        // Leaving for the main menu returns every spawned actor, inactive, under the object pooler
        // and loads build scene 1.
        Play("Escape", "Escape", "click MainMenu", "0.5");
        Assert.All(spawned, a => Assert.True(!a.activeSelf && a.transform.parent == ObjectPooler.instance.transform));
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
        Assert.IsType<MainMenuView>(ViewManager.GetCurrentView());
        Assert.True(Shows("MainMenuView/Start/Text: \"Start\""));
    }

    /// <summary>
    /// 1000 damage from the player kills outright, with a direction and a hit point set.
    /// </summary>
    static void Kill(Actor a) => a.health.ApplyDamage(new DamageData { attacker = Actor.PLAYER, amount = 1000f, direction = Vector3.forward, point = a.transform.position });

    [Fact]
    public void SurvivalWavesSpawnOutOfViewAndSlowTimeOnTheLastKill()
    {
        // maxEnemiesAtOnce is cut to 3 right after boot, so wave 1 cannot field all its enemies at
        // once.
        Start("Survival", "0.02");
        var gm = Find<SurvivalGM>();
        gm.maxEnemiesAtOnce = 3;
        var spawnedAt = new List<Vector3>();
        Actor.OnActorSpawned += a => spawnedAt.Add(a.transform.position);
        Play("1.1");
        // The player wears exactly the clothing manager's base items.
        Assert.Equal(ClothingManager.instance.baseItems, Actor.PLAYER.clothes.clothes.Select(c => c.item));
        Play("1");
        // Wave 1 has 4 enemies in all, 3 on the field, every one a quickster; killing those 3
        // leaves 1 to come and none on the field.
        Assert.Equal((1, 4, 3), (gm.wave, gm.enemiesLeft, enemies.Count));
        Assert.True(Shows("enemiesLeft:4") && Shows("enemies:3"));
        Assert.All(enemies, e => Assert.IsType<QuicksterAI>(e.brain));
        var first = enemies.ToList();
        first.ForEach(Kill);
        Play("0.02");
        Assert.Equal((1, 0), (gm.enemiesLeft, enemies.Count));
        Assert.True(Shows("enemiesLeft:1") && Shows("enemies:0"));
        Play("1");
        // The fourth enemy spawns within 1 s; killing it sets time scale to slowdownScale, which
        // still holds 1.9 s later and is back to 1 after 0.2 s more.
        var last = Assert.Single(enemies);
        Kill(last);
        Assert.Equal(gm.slowdownScale, Time.timeScale);
        Play("1.9");
        Assert.Equal(gm.slowdownScale, Time.timeScale);
        Play("0.2");
        Assert.Equal(1f, Time.timeScale);
        // Four spawns in all, none beyond z 10.
        Assert.Equal(4, spawnedAt.Count);
        Assert.DoesNotContain(spawnedAt, p => p.z > 10f);
        Play("4");
        // Wave 2 starts 4 s later with 5 enemies; the first wave's bodies stay active until 6 s
        // after that, then are inactive and gone from actors.
        Assert.Equal((2, 5), (gm.wave, gm.enemiesLeft));
        Assert.True(first.All(e => e.gameObject.activeSelf));
        Play("6");
        Assert.True(first.All(e => !e.gameObject.activeSelf && !actors.Contains(e)));
    }

    [Fact]
    public void FreeroamPlayerPushesThePropAndTheDummyHoldsItsPose()
    {
        // Freeroam starts in a cutscene, and play begins by 1.1 s.
        Start("Freeroam", "0.5");
        Assert.True(Actor.PLAYER.isPlayer && Actor.PLAYER.team == 0);
        Assert.Equal(GameState.Cutscene, GameManager.gameState);
        Play("0.6");
        Assert.Equal(GameState.Game, GameManager.gameState);
        var player = Actor.PLAYER.transform;
        var crate = Root("Crate").transform;
        Play("W 0.3");
        float free = player.position.z;
        Play("W 1.5");
        // The crate goes ahead; pushed back, the player covers under 3/4 of its free pace.
        Assert.True(crate.position.z > 5f);
        // 1.5 s is five times 0.3 s, hence the factor 5: if 0.3 s of walking reached z 1.2, the
        // next 1.5 s must gain under 4.5.
        Assert.True(player.position.z - free < 0.75f * 5f * free);
        var dummy = Root("AnimatedDummy").GetComponent<Animator>();
        // The dummy's animator is frozen at half its clip, and its world line shows its position
        // and top_right as its state.
        Assert.Equal(0f, dummy.speed);
        Assert.Equal(0.5f, dummy.GetCurrentAnimatorStateInfo(0).normalizedTime);
        Assert.True(Shows("[world] AnimatedDummy (3.0, 0.0, 3.0) top_right"));
    }

    [Fact]
    public void TestMissionRunsFromSubtitlesToTheCellar()
    {
        // At 1.5 s the mission is in a cutscene with its first subtitle on screen.
        Start("TestMission", "1.5");
        Assert.Equal(GameState.Cutscene, GameManager.gameState);
        Assert.True(Shows("SubtitlePanel/Text: \"Похоже это здесь."));
        // Space held on from the first line does not dismiss the second.
        Play("Space 1", "1");
        Assert.True(Shows("SubtitlePanel/Text: \"Надеюсь еще никто его не стыбзил.\""));
        // A fresh Space press dismisses the second line; 1 s later the first objective shows and
        // play begins.
        Play("Space", "1");
        Assert.True(Shows("MissionTab/Objective: \"Зайдите в здание и найдите ключ\""));
        Assert.Equal(GameState.Game, GameManager.gameState);
        var mission = Find<TestMission>();
        var cellar = mission.cellarDoorTrigger.gameObject;
        // The cellar door trigger stays inactive until the first key trigger is entered.
        Assert.False(cellar.activeSelf);

        // 0.8 s of walking forward reaches the key trigger.
        Play("W 0.8");
        Assert.True(mission.firstKeyTrigger.entered && cellar.activeSelf);
        Play("1");
        Assert.True(Shows("SubtitlePanel/Text: \"Отлично! Теперь можно попасть в подвал."));
        Play("4");
        Assert.True(Shows("MissionTab/Objective: \"Откройте дверь в подвал\""));
        var door = mission.cellarDoor.GetComponent<Rigidbody>();
        // The door starts kinematic, and walking into it keeps the player short of z 6 with the
        // cellar trigger unentered.
        Assert.True(door.isKinematic);
        // The locked door holds the player back.
        Play("W 0.5", "W 1.5");
        Assert.True(Player.transform.position.z < 6f);
        Assert.False(mission.cellarDoorTrigger.entered);
        // E makes the door's body dynamic and deactivates the lock object.
        Play("E");
        Assert.False(door.isKinematic);
        Assert.False(Root("CellarDoorLock").activeSelf);

        // Unlocked, the door is pushed aside.
        Play("W 1.5", "1");
        // The door has moved from (0, 0, 6), the cellar trigger has been entered, and the closing
        // cutscene line shows.
        Assert.NotEqual(new Vector3(0f, 0f, 6f), door.transform.position);
        Assert.True(mission.cellarDoorTrigger.entered);
        Assert.Equal(GameState.Cutscene, GameManager.gameState);
        Assert.True(Shows("SubtitlePanel/Text: \"Все на месте."));
    }

    [Fact]
    public void SlapFestScoresEachActionWithItsValueAndLabel()
    {
        Start("SlapFest", "0.5");
        var gm = Find<SlapFestGM>();
        Actor p = Actor.PLAYER, e0 = enemies[0], e1 = enemies[1];
        gm.AddParryScore(p);
        // A parry scored during entry leaves teamScore empty.
        Assert.Empty(SlapFestGM.teamScore);
        Play("0.6");
        var added = new List<string>();
        // Each score event is recorded as name, label and points.
        OnScoreAdded += (a, label, score) => added.Add($"{a.name} {label} {score}");
        // 7.9 damage scores 7; a parry hit of 7 damage scores 10 under the counter-attack label.
        gm.AddHitScore(new DamageData { attacker = e0, amount = 7.9f });
        gm.AddHitScore(new DamageData { attacker = e0, amount = 7f, isParryHit = true });
        // A knockout scores 100, a knockout from a parry hit 150, and a multikill 150.
        gm.AddEliminationScore(p, new DamageData { attacker = e0 });
        gm.AddEliminationScore(p, new DamageData { attacker = e1, isParryHit = true });
        gm.AddMultikillScore(e1, new[] { p, e0 });
        gm.AddParryScore(p);
        gm.AddBlockScore(p);
        gm.AddDodgeScore(p);
        Assert.Equal(new[] { "Enemy_0 Удар 7", "Enemy_0 Контратака 10", "Enemy_0 Устранение 100", "Enemy_1 Устранение с перехватом 150",
            "Enemy_1 Множественное устранение 150", "Player Перехват 50", "Player Блок 5", "Player Уворот 75", "Player Уворот 75" }, added);
        Assert.Equal(new[] { 0, 1, 0, 0, 1, 1, 0, 0 }, SlapFestGM.actorScore[e0].actionCount);
        // Totals: Enemy_0 7 + 10 + 100 = 117; Enemy_1 150 + 150 = 300; the player 50 + 5 + 75 =
        // 130.
        Assert.Equal((117, 300, 130), (SlapFestGM.actorScore[e0].totalScore, SlapFestGM.actorScore[e1].totalScore, SlapFestGM.actorScore[p].totalScore));
        // Team 1 is the sum of its two enemies, 117 + 300 = 417.
        Assert.Equal((417, 130), (SlapFestGM.teamScore[1].GetTeamScore(), SlapFestGM.teamScore[0].GetTeamScore()));
        // Enemy_0's plain knockout and Enemy_1's parry knockout make two.
        Assert.Equal(2, SlapFestGM.teamScore[1].GetTeamActionCount(ActionType.Knockout) + SlapFestGM.teamScore[1].GetTeamActionCount(ActionType.CounterKnockout));
        // Once the attacker is back in the pool, its hit adds neither score nor event.
        ObjectPooler.ReturnToPool(e1.gameObject);
        gm.AddHitScore(new DamageData { attacker = e1, amount = 5f });
        Assert.Equal(9, added.Count);
        Assert.Equal(417, SlapFestGM.teamScore[1].GetTeamScore());
    }

    [Fact]
    public void OneSwingKnockingOutTwoScoresAMultikillAndOnlyTheHealthLost()
    {
        Start("SlapFest", "1.1");
        var p = Actor.PLAYER.transform;
        // Both enemies stand 1 m ahead, 0.25 m to either side, facing the player, at 1 health.
        foreach (var (e, side) in new[] { (enemies[0], -0.25f), (enemies[1], 0.25f) })
        {
            e.transform.SetPositionAndRotation(p.position + p.forward + p.right * side, Quaternion.LookRotation(-p.forward));
            e.health.currentHealth = 1f;
        }
        var added = new List<string>();
        OnScoreAdded += (a, label, score) => added.Add($"{a.name} {label} {score}");
        // The swing's scan holds 32 colliders: the player's own 17 bones are left out so both victims fit.
        foreach (var bone in Actor.PLAYER.GetComponentsInChildren<CapsuleCollider>()) bone.enabled = false;
        // One swing knocks out both, scoring the 150-point multikill.
        Play("Mouse0", "0.4");
        Assert.Contains("Player Множественное устранение 150", added);
        // A knockout blow reports only the health it took.
        Assert.Equal(2, added.Count(l => l == "Player Удар 1"));
    }

    [Fact]
    public void SlapFestLeaderboardBreaksTiesByActionsAndMovesTheCrown()
    {
        Start("SlapFest", "1.1");
        var gm = Find<SlapFestGM>();
        Actor p = Actor.PLAYER, e0 = enemies[0];
        var moves = new List<(int, int, int)>();
        // Placements are 1-based, and −1 stands for a team that had no place before.
        OnTeamPlacementChanged += (team, from, to) => moves.Add((team.id, from, to));
        // With equal 100-point totals, the team that scored first holds place 1.
        gm.AddScore(e0, ActionType.Hit, 100);
        gm.AddScore(p, ActionType.Hit, 100);
        Assert.Equal(new[] { (1, -1, 1), (0, -1, 2) }, moves);
        // A zero-point block gives the player one more action, breaking the tie, so the player's
        // team moves up and takes the crown.
        gm.AddScore(p, ActionType.Block, 0);
        Assert.Equal(new[] { (0, 2, 1), (1, 1, 2) }, moves.Skip(2));
        Assert.True(Card(p).crown.enabled);
        Assert.False(Card(e0).crown.enabled);
        // Zero-point actions still shift the lead: Enemy_0's dodge gives team 1 first place again,
        // and the player's counter knockout takes it back.
        gm.AddScore(e0, ActionType.Dodge, 0);
        Assert.Equal(1, SlapFestGM.sortedTeams[0].id);
        gm.AddScore(p, ActionType.CounterKnockout, 0);
        Assert.Equal(0, SlapFestGM.sortedTeams[0].id);

        // With the player's team ahead the end screen shows the victory title; 3.5 s later its
        // exit button returns to the menu scene and the main menu view.
        SlapFestEndscreen.Show();
        Assert.True(Shows("SlapFestEndscreen/Title: \"Победа\""));
        Play("3.5", "click ExitToMenu", "0.5");
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        Assert.IsType<MainMenuView>(ViewManager.GetCurrentView());
    }
}
