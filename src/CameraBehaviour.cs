/*
 * Drives a Cinemachine third-person camera that follows whichever actor is handed to AssignTarget,
 * and shakes it when actors are hurt or killed. Awake stores the component as the static instance
 * and subscribes to actor damage, actor kill and settings-saved events. It also records each
 * impulse listener's inspector gain so the saved camera-shake setting can scale it. Every frame,
 * LateUpdate handles a ragdolled target and FixedUpdate an upright one. Both move the Follow
 * transform between a point above the actor root and the actual hips, and ease damping toward the
 * matching preset.
 */
using ELRITRA.Extensions;
using Unity.Cinemachine;
using UnityEngine;

public class CameraBehaviour : MonoBehaviour
{
    public static CameraBehaviour instance;

    CinemachineCamera m_cineCamera;

    CinemachineCamera cineCamera => m_cineCamera ?? (m_cineCamera = GetComponent<CinemachineCamera>());

    CinemachineThirdPersonFollow m_tpFollow;

    CinemachineThirdPersonFollow tpFollow => m_tpFollow ?? (m_tpFollow = GetComponent<CinemachineThirdPersonFollow>());

    public CinemachineImpulseSource hitImpulse;
    public CinemachineImpulseSource knockoutImpulse;

    public CinemachineImpulseListener hitImpulseListener;
    public CinemachineImpulseListener knockoutImpulseListener;

    /// <summary>
    /// These are the inspector gains captured in Awake. The shake setting always multiplies these,
    /// not the current gain, so repeated saves never compound: a gain of 2 with a setting of 0.5
    /// gives 1 on every save.
    /// </summary>
    float maxHitImpulseGain;
    float maxKnockImpulseGain;

    Actor target;
    Transform targetHips;
    /// <summary>
    /// At 0 the camera follows the root raised by the hips' local height; at 1 it follows the hips
    /// themselves. The value eases toward 1 while the target is ragdolled and back toward 0
    /// otherwise.
    /// </summary>
    float ragdollBlend;
    public Vector3 ragdollDamping = Vector3.one * 1f;
    public Vector3 normalDamping = Vector3.one * 0.1f;
    public UpdateMode updateMode;

    private void Awake() {
        instance = this;
        Actor.OnActorDamage += OnActorDamage;
        Actor.OnActorKilled += OnActorKilled;

        SettingsView.OnSettingsSaved += OnSettingsSaved;

        maxHitImpulseGain = hitImpulseListener.Gain;
        maxKnockImpulseGain = knockoutImpulseListener.Gain;

        // A PlayerPrefs default of 1 keeps the full inspector gain until a shake setting has been
        // saved.
        hitImpulseListener.Gain = maxHitImpulseGain * PlayerPrefs.GetFloat(SettingsView.KEY_CAMSHAKE, 1);
        knockoutImpulseListener.Gain = maxKnockImpulseGain * PlayerPrefs.GetFloat(SettingsView.KEY_CAMSHAKE, 1);
    }

    void OnDestroy() {
        Actor.OnActorDamage -= OnActorDamage;
        Actor.OnActorKilled -= OnActorKilled;

        SettingsView.OnSettingsSaved -= OnSettingsSaved;
    }

    void LateUpdate() {
        // Requires targetHips, which AssignTarget sets together with target. Lerp with t =
        // deltaTime closes about that fraction of the remaining gap each frame, roughly 1.7% per
        // frame at 60 fps.
        if (target && target.ragdoll.active) {
            ragdollBlend = Mathf.Lerp(ragdollBlend, 1, Time.deltaTime);
            // Rotation comes from the actor's look angles, so the camera keeps the player's aim
            // while the body tumbles.
            cineCamera.Follow.SetPositionAndRotation(Vector3.Lerp(target.transform.position + Vector3.up * targetHips.localPosition.y, targetHips.position, ragdollBlend), Quaternion.Euler(target.input.lookAngles));
            tpFollow.Damping = Vector3.Lerp(tpFollow.Damping, ragdollDamping, Time.deltaTime);
        }
    }

    void FixedUpdate() {
        if (target && !target.ragdoll.active) {
            // Inside FixedUpdate, Time.deltaTime returns the fixed timestep, so here the blend
            // eases back at the physics rate.
            ragdollBlend = Mathf.Lerp(ragdollBlend, 0, Time.deltaTime);
            cineCamera.Follow.SetPositionAndRotation(Vector3.Lerp(target.transform.position + Vector3.up * targetHips.localPosition.y, targetHips.position, ragdollBlend), Quaternion.Euler(target.input.lookAngles));
            tpFollow.Damping = Vector3.Lerp(tpFollow.Damping, normalDamping, Time.deltaTime);
        }
    }

    /// <summary>
    /// Does nothing if no CameraBehaviour has awoken yet. The actor's skeleton must map the Hips
    /// bone, because both update methods read it.
    /// </summary>
    public static void AssignTarget(Actor actor) {
        if (instance == null) {
            return;
        }

        instance.target = actor;
        instance.targetHips = actor.anim.skeleton[HumanBodyBones.Hips];
    }

    void OnSettingsSaved() {
        hitImpulseListener.Gain = maxHitImpulseGain * PlayerPrefs.GetFloat(SettingsView.KEY_CAMSHAKE, 1);
        knockoutImpulseListener.Gain = maxKnockImpulseGain * PlayerPrefs.GetFloat(SettingsView.KEY_CAMSHAKE, 1);
    }

    void OnActorDamage(Actor actor, DamageData data) {
        // Only shakes when the player is hit, or when the player is the attacker; fights between
        // other actors produce no shake.
        if (!actor.isPlayer) {
            if (data.attacker == null || !data.attacker.isPlayer) {
                return;
            }
        }

        hitImpulse?.GenerateImpulseAt(data.point, data.direction);
    }

    void OnActorKilled(Actor actor, DamageData data) {
        // A non-player killed by the player gets the lighter hit shake, and a non-player killed by
        // anyone else gets none. Only the player's own death uses the knockout impulse.
        if (!actor.isPlayer) {
            if (data.attacker != null && data.attacker.isPlayer) {
                hitImpulse?.GenerateImpulseAt(data.point, data.direction);
            } 
            return;
        }

        knockoutImpulse?.GenerateImpulseAt(data.point, data.direction);
    }
}
