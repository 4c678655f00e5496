/*
 * Drives combat through scripted input in a SlapFest fight: the player's swing against a blocking,
 * diving or parried enemy, the simple and quickster AIs, and the HUD's health tags, rings, parry
 * hints and player status. Each test hooks static events on ActorFighter or Actor into local lists
 * or counters. It then plays frames with Play and reads the results from actor state, health and
 * the screen's text lines. Until steps 0.02 s frames only while its condition is false, so each
 * wait ends as soon as the awaited state appears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELRITRA.Extensions;
using UnityEngine;
using Xunit;

// Jobs 7, 8, 10 and 11 (block and dodge, parry and takedown, AI, HUD), then the rules they rest on.
public class CombatTests : GameTest
{
    /// <summary>
    /// Straight-line distance, height included, from the actor to whichever actor is marked as
    /// player.
    /// </summary>
    static float Dist(Actor a) => Vector3.Distance(a.transform.position, Player.transform.position);

    // Steps frames until done holds or max seconds pass.
    static bool Until(Func<bool> done, float max = 3f)
    {
        // With the 3 s default this runs about 150 frames at most; the condition is checked once
        // more after the loop, so a state reached on the last frame still counts.
        for (float t = 0f; t < max && !done(); t += 0.02f) Play("0.02");
        return done();
    }

    [Fact]
    public void BlockingOrDivingEnemyTakesNoDamage()
    {
        // Fight puts the first enemy 1.2 m in front of the player, facing it, and sends the others
        // 40 m back, so only this enemy is within the player's reach.
        var enemy = Fight();
        var blocked = new List<(Actor, Actor)>();
        var dodged = new List<(Actor, Actor)>();
        // Each record is the pair the event passes; the assertions expect the player first and the
        // enemy second.
        ActorFighter.OnAttackBlocked += (a, v) => blocked.Add((a, v));
        ActorFighter.OnAttackDodged += (a, v) => dodged.Add((a, v));
        // The enemy's own input holds block, as its brain would.
        enemy.input.blockHold = true;
        // Mouse0 and then 0.4 s lets the player's swing land while the block is held; health still
        // at 100 shows nothing got through.
        Play("Mouse0", "0.4");
        Assert.True(enemy.fighter.isBlocking);
        Assert.Equal(new[] { (Player, enemy) }, blocked);
        Assert.Equal(100f, enemy.health.currentHealth);
        // The block plays a one-shot whose object name starts with BlockSFX among the SFX
        // children.
        Assert.Contains(SFXOneShotters.instance.GetComponentsInChildren<SFXOneShot>(), s => s.name.StartsWith("BlockSFX"));

        enemy.input.blockHold = false;
        // Waits for the player's attack to end so that the next click starts a fresh swing.
        Assert.True(Until(() => State(Player) == "idle"));
        // Dive is held only for the click's frame and then released; by the time the swing runs,
        // the enemy must already be in its dive state.
        enemy.input.dive = true;
        Play("Mouse0");
        enemy.input.dive = false;
        Assert.Equal("dive", State(enemy));
        Play("0.4");
        // The dive is recorded once as a dodge and the block list keeps only its earlier entry, so
        // a dodge is not counted as a block.
        Assert.Equal(new[] { (Player, enemy) }, dodged);
        Assert.Single(blocked);
        Assert.Equal(100f, enemy.health.currentHealth);
    }

    [Fact]
    public void ParryStartsTheTakedownWhoseEndHitAloneKills()
    {
        var enemy = Fight();
        // Starting at 30 health keeps the takedown's damage easy to trace in the assertion below.
        enemy.health.currentHealth = 30f;
        TakedownAnimationConfig config = default;
        Vector3 pointA = default, pointB = default;
        // Captures the takedown config and works out where both actors should stand: the midpoint
        // between them, turned to face from attacker to victim on the flat, plus offsetA for the
        // attacker and offsetB turned half round for the victim.
        ActorFighter.OnParryStarted += (a, v, c) =>
        {
            Assert.Same(Player, a);
            Assert.Same(enemy, v);
            config = c;
            var start = a.transform.position;
            // E.g. with the player at the origin and the enemy 1.2 m ahead, the point lies 0.6 m
            // ahead and the rotation faces straight forward.
            var point = (start + v.transform.position) * 0.5f;
            var rotation = Quaternion.LookRotation((v.transform.position - start).WithY(0f), Vector3.up);
            pointA = point + rotation * c.offsetA;
            pointB = point + rotation * Quaternion.Euler(0f, 180f, 0f) * c.offsetB;
        };
        var left = new List<float>();
        // Records the enemy's health after each blow from the player, so the list shows what each
        // blow left.
        Actor.OnActorDamage += (a, d) => { if (a == enemy && d.attacker == Player) left.Add(a.health.currentHealth); };
        DamageData kill = default;
        Actor.OnActorKilled += (a, d) => kill = d;

        // The enemy's brain swings at the player; F during the swing parries it.
        Assert.True(Until(() => Player.fighter.currentAttackers.Contains(enemy)));
        Assert.Equal("punch", State(enemy));
        // F during that punch parries it; the config the event passes names the parried attack.
        Play("F");
        Assert.Equal("punch", config.attackName);
        Assert.True(Player.fighter.isPerformingTakedown && enemy.fighter.isReceivingTakedown);
        // After 0.4 s both actors play their reversal states and stand on the computed points to
        // within 1 cm.
        Play("0.4");
        Assert.Equal("reversal_A", State(Player));
        Assert.Equal("reversal_B", State(enemy));
        Assert.True(Vector3.Distance(pointA, Player.transform.position) < 0.01f);
        Assert.True(Vector3.Distance(pointB, enemy.transform.position) < 0.01f);

        // Waits up to 2 s for the kill event to fill in an attacker.
        Assert.True(Until(() => kill.attacker != null, 2f));
        // Two blows hurt but leave 1 health; the takedownEnd hit kills.
        Assert.Equal(new[] { 30f - 15f * GameModeBase.playerDamageMult, 1f }, left);
        // The kill's damage data names the player and carries both the takedownEnd and the
        // parry-hit flags.
        Assert.Same(Player, kill.attacker);
        Assert.True(kill.attackData.takedownEnd && kill.isParryHit);
        Assert.Equal(0f, enemy.health.currentHealth);
        Assert.Equal("ragdoll", State(enemy));
    }

    [Fact]
    public void SimpleAIWalksUpPunchesEachAttackDelayAndWandersOnceThePlayerIsDead()
    {
        // Boots straight into SlapFest instead of Fight, so the enemy starts from its spawn, over
        // 5 m from the player.
        Boot("SlapFest");
        Play("1.1");
        var enemy = GameModeBase.enemies[0];
        var ai = enemy.GetComponent<SimpleAI>();
        var attacks = new List<(float time, float dist)>();
        // Each entry into an animation state tagged attack records the time and the distance to
        // the player at that moment.
        enemy.anim.onAnimStateEnter += s => { if (s.IsTag("attack")) attacks.Add((Time.time, Dist(enemy))); };
        Assert.True(Dist(enemy) > 5f);
        Assert.True(Until(() => attacks.Count == 2, 6f));
        // The first swing comes later than attackDelay in game time and inside engageDistance; the
        // second comes at least attackDelay after the first.
        Assert.True(attacks[0].time > ai.attackDelay && attacks[0].dist < ai.engageDistance);
        Assert.True(attacks[1].time - attacks[0].time >= ai.attackDelay);

        // 1000 damage kills the player outright.
        Player.health.ApplyDamage(new DamageData { attacker = enemy, amount = 1000f });
        Play("0.1");
        // Once the player is dead every enemy's agent moves at 1.65, some enemy strays past 4 m
        // within 10 s, and no third attack comes.
        Assert.All(GameModeBase.enemies, e => Assert.Equal(1.65f, e.agent.speed));
        Assert.True(Until(() => GameModeBase.enemies.Any(e => Dist(e) > 4f), 10f));
        Assert.Equal(2, attacks.Count);
    }

    [Fact]
    public void HudFollowsHealthTagsRingsAndParryHints()
    {
        var enemy = Fight();
        // One hit takes the enemy from 100 to 85, so both the ring under it and its health tag's
        // filler read 0.85.
        Play("Mouse0", "0.4");
        Assert.True(Shows($"[screen] {enemy.name}/Marker/Ring: fill 0.85"));
        var tag = Find<HealthTagManager>().trackers.Single(t => t.actor == enemy).healthTag;
        Assert.Equal(0.85f, tag.filler.fillAmount, 3);
        // Just after the hit the damage bar still shows the old full value and its colour is
        // mostly opaque.
        Assert.Equal(1f, tag.damage.fillAmount);
        Assert.True(tag.damageColor.color.a > 0.5f);
        var tagAt = ((RectTransform)tag.transform).anchoredPosition;
        // Moving the enemy 1 m to the right must shift its tag more than 50 units on screen within
        // one frame.
        enemy.transform.position += Vector3.right;
        Play("0.02");
        Assert.True(((RectTransform)tag.transform).anchoredPosition.x > tagAt.x + 50f);
        var ring = enemy.GetComponentInChildren<ActorMarker>().transform.position;
        // The ring follows the hips bone, flattened to 1 cm above the ground.
        Assert.Equal(enemy.anim.skeleton[HumanBodyBones.Hips].position.WithY(0.01f), ring);

        // The enemy's punch: a parry hint over it fades in while the swing is under way.
        Assert.True(Until(() => Player.fighter.currentAttackers.Contains(enemy)));
        var hint = Find<ParryNotification>();
        var alpha = hint.GetComponent<CanvasGroup>();
        // 0.2 s into the swing the hint's alpha is past 0.3 and the hint sits within 10 units
        // horizontally of the enemy's tag.
        Play("0.2");
        Assert.True(alpha.alpha > 0.3f);
        Assert.InRange(((RectTransform)hint.transform).anchoredPosition.x - ((RectTransform)tag.transform).anchoredPosition.x, -10f, 10f);
        Assert.True(Shows("[screen] SYSTEMS/GameplayScreen/ParryWidget/ParryNotification(Clone)/Label: \"Parry\""));
        Assert.True(Until(() => Player.health.currentHealth < 100f));
        var status = Find<PlayerStatus>();
        // Formatted as the label is, so 85 health reads "85%".
        string percent = $"{Player.health.currentHealth / 100f:0%}";
        Play("0.02");
        Assert.True(Shows($"[screen] SYSTEMS/GameplayScreen/PlayerStatus/Health: \"{percent}\""));
        Assert.Equal(Player.health.currentHealth / 100f, status.healthFiller.fillAmount);
        // Right after the hit the player's damage bar is still full; once the hint has gone and 1
        // s more has passed it has drained to 0.
        Assert.Equal(1f, status.healthDamage.fillAmount);
        Assert.True(status.healthDamage.color.a > 0.5f);
        Assert.True(Until(() => !hint.gameObject.activeSelf));
        Play("1");
        Assert.Equal(0f, status.healthDamage.fillAmount);

        // 20 health, under a quarter, turns the outline on and makes the background colour change
        // over the next 0.5 s.
        Player.health.currentHealth = 20f;
        Play("0.02");
        Assert.True(Shows("[screen] SYSTEMS/GameplayScreen/PlayerStatus/Health: \"20%\""));
        Assert.True(status.healthFillerOutline.enabled);
        var pulse = status.healthBackground.color;
        Play("0.5");
        Assert.NotEqual(pulse, status.healthBackground.color);
    }

    [Fact]
    public void DeathDropsEveryAttackerAndTheDeadPlayerDoesNotRecover()
    {
        var enemy = Fight();
        var other = GameModeBase.enemies[1];
        // Registers both enemies as attackers directly, without any swing.
        Player.fighter.StartAttackTelegraph(enemy);
        Player.fighter.StartAttackTelegraph(other);
        var removed = new List<Actor>();
        Player.fighter.onActorRemovedFromAttackers += removed.Add;
        Player.health.ApplyDamage(new DamageData { attacker = enemy, amount = 1000f });
        Assert.Empty(Player.fighter.currentAttackers);
        // The names are sorted before comparing, so the order of removal is not checked.
        Assert.Equal(new[] { enemy, other }, removed.OrderBy(a => a.name));
        // After 3 s the dead player is still at 0 health and in ragdoll.
        Play("3");
        Assert.Equal(0f, Player.health.currentHealth);
        Assert.Equal("ragdoll", State(Player));
    }

    [Fact]
    public void ParryHintsFollowOnlyTheMarkedPlayerAndShowOnlyParryableSwings()
    {
        var enemy = Fight();
        var other = GameModeBase.enemies[1];
        var old = Player;
        Assert.True(Until(() => old.fighter.currentAttackers.Contains(enemy)));
        Play("0.1");
        var hint = Find<ParryNotification>();
        var alpha = hint.GetComponent<CanvasGroup>();
        // The attacker drops out mid-swing; its hint, reused for an attacker with no swing, stays clear.
        old.fighter.StopAttackTelegraph(enemy);
        old.fighter.StartAttackTelegraph(other);
        // The hint object stays active; only its alpha shows that no parry is possible.
        Assert.True(hint.gameObject.activeSelf);
        Play("0.3");
        Assert.True(alpha.alpha < 0.01f);

        // Unmarked, the old player's attackers bring no hints.
        Actor.MarkAsPlayer(null);
        Assert.False(hint.gameObject.activeSelf);
        // Stopping and restarting the telegraph adds other back as an attacker, which would bring
        // a hint for a marked player.
        old.fighter.StopAttackTelegraph(other);
        old.fighter.StartAttackTelegraph(other);
        Assert.False(hint.gameObject.activeSelf);
        // With old marked again, the same re-add shows the hint.
        Actor.MarkAsPlayer(old);
        old.fighter.StopAttackTelegraph(other);
        old.fighter.StartAttackTelegraph(other);
        Assert.True(hint.gameObject.activeSelf);
    }

    [Fact]
    public void BlockNeedsABlockableAttackFacedWithin60Degrees()
    {
        var enemy = Fight();
        int blocked = 0;
        ActorFighter.OnAttackBlocked += (a, v) => blocked++;
        enemy.input.blockHold = true;
        var p = Player.transform;
        // Turned to face the player's right, the enemy faces outside the 60° cone, so the hit
        // lands and 100 drops to 85.
        enemy.transform.rotation = Quaternion.LookRotation(p.right);
        Play("Mouse0", "0.4");
        Assert.Equal(85f, enemy.health.currentHealth);

        // Behind the player and facing it: the back attack is not blockable.
        Assert.True(Until(() => State(Player) == "idle"));
        // Put 1.2 m behind the player with the player's own rotation, the enemy faces the player's
        // back; the attack becomes attack_back and takes another 15, leaving 70, with no block
        // counted.
        enemy.transform.SetPositionAndRotation(p.position - p.forward * 1.2f, p.rotation);
        Play("Mouse0", "0.4");
        Assert.Equal("attack_back", Player.fighter.lastAttackNameEntered);
        Assert.Equal(70f, enemy.health.currentHealth);
        Assert.Equal(0, blocked);
    }

    [Fact]
    public void ParryNeedsAParryableSwingUnderWay()
    {
        var enemy = Fight();
        int parries = 0;
        ActorFighter.OnParryStarted += (a, v, c) => parries++;
        // F with no attack under way must not start a takedown.
        Play("F");
        // A one-frame click, as the brain gives.
        enemy.input.kickClick = true;
        Play("0.02");
        enemy.input.kickClick = false;
        // The kick is under way and the enemy is among the player's attackers, yet F gives no
        // parry and no takedown, so a kick is not parryable.
        Play("0.1");
        Assert.Equal("kick", State(enemy));
        Assert.Contains(enemy, Player.fighter.currentAttackers);
        Play("F");
        Assert.Equal(0, parries);
        Assert.False(Player.fighter.isPerformingTakedown);
    }

    [Fact]
    public void QuicksterHoldsBackUntilHitsBeforeBurstThenAttacksUntilItsHitsLandBack()
    {
        var enemy = Fight("Survival", "2.5");
        var ai = enemy.GetComponent<QuicksterAI>();
        // The quickster now holds back until it has taken two hits.
        ai.hitsBeforeBurst = 2;
        int attacks = 0, landed = 0;
        enemy.anim.onAnimStateEnter += s => attacks += s.IsTag("attack") ? 1 : 0;
        Actor.OnActorDamage += (a, d) => landed += d.attacker == enemy ? 1 : 0;
        // Three seconds with no hits taken: no attack at all.
        Play("3");
        Assert.Equal(0, attacks);
        // Two player hits 1 s apart take 30 off, leaving 70; the quickster then attacks until two
        // of its hits land, and no further attack follows in the next 3 s.
        Play("Mouse0", "1", "Mouse0", "1");
        Assert.Equal(70f, enemy.health.currentHealth);
        Assert.True(Until(() => landed == 2, 8f));
        Assert.Equal(2, attacks);
        Play("3");
        Assert.Equal(2, attacks);
    }

    [Fact]
    public void HudTagGoesOnDeathPulseOnlyBelowAQuarterNoHintForAKick()
    {
        var enemy = Fight();
        var tags = Find<HealthTagManager>().trackers;
        var tag = tags.Single(t => t.actor == enemy).healthTag;
        // Killing the enemy removes its tracker and destroys its tag within a frame; Unity's ==
        // null sees the destroyed tag.
        enemy.health.ApplyDamage(new DamageData { attacker = Player, amount = 1000f });
        Play("0.02");
        Assert.DoesNotContain(tags, t => t.actor == enemy);
        Assert.True(tag == null);
        // Two trackers remain, one for each actor still alive.
        Assert.Equal(2, tags.Count);

        var status = Find<PlayerStatus>();
        // 30 health is above a quarter: no outline, and the background stays black.
        Player.health.currentHealth = 30f;
        Play("0.02");
        Assert.False(status.healthFillerOutline.enabled);
        Assert.Equal(Color.black, status.healthBackground.color);

        var kicker = GameModeBase.enemies[1];
        var p = Player.transform;
        // The second enemy is put 1.2 m to the player's right, facing the player, and kicks for
        // one frame.
        kicker.transform.SetPositionAndRotation(p.position + p.right * 1.2f, Quaternion.LookRotation(-p.right));
        kicker.input.kickClick = true;
        Play("0.02");
        kicker.input.kickClick = false;
        Play("0.3");
        var hint = Find<ParryNotification>();
        Assert.True(hint.gameObject.activeSelf);
        // A hint appears for the kick but stays at alpha 0, since a kick cannot be parried.
        Assert.Equal(0f, hint.GetComponent<CanvasGroup>().alpha);
    }
}
