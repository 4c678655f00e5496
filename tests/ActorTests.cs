/*
 * Each case starts from Boot or Fight, feeds inputs through Play, then checks actor positions,
 * animator states, health and ragdolls. Event handlers attached before Play (onAnimStateEnter,
 * OnActorDamage, OnActorKilled) count or record what happened while it ran. The cases cover
 * walking and diving, a punch-then-kick combo, attacks with nobody in reach, hits scaled by
 * GameModeBase's multipliers, kills that ragdoll the enemy, and the player's ragdoll toggle with
 * its get-up.
 */
using System.Linq;
using Unity.Cinemachine;
using UnityEngine;
using Xunit;

public class ActorTests : GameTest
{
    [Fact]
    public void WMovesAlongCameraSteersAndDivesOnce()
    {
        Boot("Freeroam");
        Play("1.2");
        var p = Player.transform;
        Play("W 0.4");
        Assert.InRange(p.position.z, 1.4f, 1.8f);
        Assert.InRange(p.position.x, -0.05f, 0.05f);
        Assert.True(Player.motor.bean.isGrounded);
        var follow = CameraBehaviour.instance.GetComponent<CinemachineCamera>().Follow;
        // The camera's Follow target has to stay within 0.15 of a point one unit above the
        // player's root.
        Assert.True(Vector3.Distance(follow.position, p.position + Vector3.up) < 0.15f);

        Play("D 0.5");
        // Besides moving right, the player must have turned: forward.x > 0.7 means facing within
        // about 45.6° of +x.
        Assert.True(p.position.x > 0.5f && p.forward.x > 0.7f);

        int dives = 0;
        // Counts entries into the dive state, so a Space pressed mid-dive that starts no new dive
        // shows up as the count staying at 1.
        Player.anim.onAnimStateEnter += s => dives += s.IsName("dive") ? 1 : 0;
        Play("D Space");
        Assert.True(Player.motor.isDiving);
        Assert.Equal("dive", State(Player));
        Play("D 0.3", "D Space", "D 0.5");
        Assert.Equal(1, dives);
        Assert.Equal("idle", State(Player));
        Play("D Space");
        // Once back in idle, Space starts a fresh dive and the count reaches 2.
        Assert.Equal(2, dives);
    }

    [Fact]
    public void PunchThenKickChainHurtTheTargetWithReactionAndSound()
    {
        var enemy = Fight();
        Play("Mouse0", "0.1");
        Assert.Same(enemy, Player.fighter.lastTargetActor);
        Assert.Equal("punch", State(Player));
        Play("Mouse1", "0.3");
        // One hit is 15 scaled by the player multiplier; with a multiplier of 2 it is 30, leaving
        // the enemy at 70.
        float hit = 15f * GameModeBase.playerDamageMult;
        Assert.Equal(100f - hit, enemy.health.currentHealth);
        Assert.Equal("hit_head", State(enemy));
        var toPlayer = Player.transform.position - enemy.transform.position;
        // The hit enemy has turned to face the player, to within 1°.
        Assert.True(Vector3.Angle(enemy.transform.forward, toPlayer) < 1f);
        // A one-shot sound whose name starts with HitSFX must exist under SFXOneShotters.
        Assert.Contains(SFXOneShotters.instance.GetComponentsInChildren<SFXOneShot>(), s => s.name.StartsWith("HitSFX"));
        Assert.Equal("punch", State(Player));

        // The kick clicked mid-punch waits for the punch's next-move point, then lands.
        Play("0.3");
        Assert.Equal("kick", State(Player));
        Play("0.5");
        Assert.Equal(100f - 2 * hit, enemy.health.currentHealth);
        Assert.Equal("hit_body", State(enemy));
    }

    [Fact]
    public void AttackWithNobodyInReachPlaysAndHurtsNobody()
    {
        // Puts the enemy 10 units ahead of the player, out of reach of the kick.
        Fight().transform.position += Player.transform.forward * 10f;
        Play("Mouse1", "0.1");
        Assert.Equal("kick", State(Player));
        Assert.Null(Player.fighter.lastTarget);
        Play("1");
        Assert.All(GameModeBase.enemies, e => Assert.Equal(100f, e.health.currentHealth));
    }

    [Fact]
    public void EnemyHitsAreScaledByTheEnemyMultiplier()
    {
        var enemy = Fight();
        DamageData taken = default;
        Actor.OnActorDamage += (a, d) => { if (a == Player) taken = d; };
        // Waits in 0.02 steps, at most 300 of them (6 in all), until the enemy lands a hit on the
        // player by itself.
        for (int i = 0; i < 300 && taken.attacker == null; i++) Play("0.02");
        Assert.Same(enemy, taken.attacker);
        Assert.Equal(15f * GameModeBase.enemyDamageMult, taken.amount);
        Assert.Equal(100f - taken.amount, Player.health.currentHealth);
        Assert.Equal("hit_head", State(Player));
    }

    [Fact]
    public void KillRagdollsAlongTheHitAndTheDeadTakeNoMoreDamage()
    {
        var enemy = Fight();
        // Exactly one player hit of health is left, so the punch kills.
        enemy.health.currentHealth = 15f * GameModeBase.playerDamageMult;
        int killed = 0;
        Actor.OnActorKilled += (a, d) => killed++;
        Play("Mouse0", "0.4");
        Assert.Equal(1, killed);
        Assert.Equal(0f, enemy.health.currentHealth);
        Assert.True(enemy.ragdoll.active);
        Assert.Equal("ragdoll", State(enemy));
        var hips = enemy.anim.skeleton[HumanBodyBones.Hips];
        // The hips' distance along the player's forward axis; after 0.5 more it must have grown by
        // over 0.5, so the body flew along the hit.
        float before = Vector3.Dot(hips.position - Player.transform.position, Player.transform.forward);
        Play("0.5");
        Assert.True(Vector3.Dot(hips.position - Player.transform.position, Player.transform.forward) > before + 0.5f);

        Play("4");
        Assert.True(enemy.ragdoll.active);
        // Damage after death changes nothing: the kill count stays 1 and health stays 0.
        enemy.health.ApplyDamage(new DamageData { attacker = Player, amount = 50f });
        Assert.Equal(1, killed);
        Assert.Equal(0f, enemy.health.currentHealth);
    }

    [Fact]
    public void RTogglesThePlayersRagdollWhichGetsUpAtRestAndBlendsBack()
    {
        Boot("Freeroam");
        Play("1.2", "W 0.5", "R");
        var rag = Player.ragdoll;
        Assert.True(rag.active);
        Assert.Equal("ragdoll", State(Player));
        string getup = null;
        // ??= keeps only the first get-up state entered.
        Player.anim.onAnimStateEnter += s => getup ??= rag.getupStates.FirstOrDefault(g => s.IsName(g.stateName))?.stateName;
        Play("1");
        Assert.True(rag.active);
        // Steps in 0.02 until the ragdoll ends, at most 200 steps (4 in all).
        for (int i = 0; i < 200 && rag.active; i++) Play("0.02");
        Assert.False(rag.active);
        // The get-up chosen is the one with the lowest score.
        Assert.Equal(rag.getupStates.OrderBy(g => g.score).First().stateName, getup);
        Assert.Equal(getup, State(Player));
        var hips = Player.anim.skeleton[HumanBodyBones.Hips];
        // Just after getting up, the hips are still low and the blend back is unfinished.
        Assert.True(hips.position.y < 0.5f && rag.blend < 1f);
        Play("0.6");
        Assert.True(rag.blend >= 1f);
        // With the blend done, the hips sit one unit above the root, to within 0.01.
        Assert.True(Vector3.Distance(Player.transform.position + Vector3.up, hips.position) < 0.01f);
        Play("1.5");
        Assert.Equal("idle", State(Player));

        Play("R", "0.1", "R");
        // A second R 0.1 later switches the ragdoll off again.
        Assert.False(rag.active);
    }
}
