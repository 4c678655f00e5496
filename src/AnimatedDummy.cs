/*
 * Freezes an Animator at a chosen normalized time of a named state, on Awake and whenever
 * inspector values change during play.
 */
using UnityEngine;

public class AnimatedDummy : MonoBehaviour
{
    private Animator m_animator;
    private Animator animator { get { return m_animator ?? (m_animator = GetComponent<Animator>()); } }

    public string stateName;
    [Range(0, 1)]
    public float stateTime;

    private void Awake()
    {
        UpdatePose();
    }

    private void OnValidate()
    {
        if (!Application.isPlaying)
            return;

        UpdatePose();
    }

    public void UpdatePose()
    {
        animator.speed = 0;
        // stateTime is normalized on layer 0, so 0.5 shows the state's midpoint.
        animator.Play(stateName, 0, stateTime);
    }
}
