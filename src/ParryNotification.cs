/*
 * Tracks one actor's hips on the canvas and fades in a marker while that actor is in an attack its
 * fighter reports as parryable. The marker fades out when the attack ends. AssignTarget moves the
 * attack-event subscriptions to the new actor, resets the fade, and deactivates the object when
 * given null.
 */
using ELRITRA;
using UnityEngine;

public class ParryNotification : MonoBehaviour
{
    public float heightOffset = 1.5f;

    Actor target;
    Transform pivot;
    RectTransform rectTransform;
    CanvasGroup canvasGroup;

    float targetAlpha;

    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        canvasGroup = GetComponent<CanvasGroup>();
    }

    void OnDestroy()
    {
        // Unsubscribing here stops the actor's events from calling into a destroyed component.
        AssignTarget(null);
    }

    void LateUpdate()
    {
        // Each frame moves alpha a fraction deltaTime*4 of the remaining gap; at 60 fps that is
        // about 6.7%.
        canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, targetAlpha, Time.deltaTime * 4f);

        Vector3 targetCanvasPoint = UIBase.WorldToCanvasPoint(pivot.position + Vector3.up * heightOffset);
        rectTransform.anchoredPosition = targetCanvasPoint;
    }

    public void AssignTarget(Actor actor)
    {
        if (target != null)
        {
            target.fighter.onStartedAttackState -= OnStartedAttack;
            target.fighter.onEndedAttackState -= OnEndedAttack;
        }

        target = actor;

        if (target != null)
        {
            target.fighter.onStartedAttackState += OnStartedAttack;
            target.fighter.onEndedAttackState += OnEndedAttack;
        }

        gameObject.SetActive(actor != null);

        if (gameObject.activeSelf)
        {
            pivot = actor.anim.skeleton[HumanBodyBones.Hips];
        }

        canvasGroup.alpha = 0f;
        targetAlpha = 0f;
    }

    void OnStartedAttack(string name)
    {
        if (!target.fighter.CanParryAttack(name))
        {
            return;
        }

        // Restarting from zero makes the marker fade in again even when an earlier attack left it
        // partly visible.
        canvasGroup.alpha = 0f;
        targetAlpha = 1f;
    }

    void OnEndedAttack(string name)
    {
        targetAlpha = 0f;
    }
}
