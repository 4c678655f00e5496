/*
 * Forwards Awake, Start, OnEnable, OnDisable and OnDestroy to UnityEvents assigned in the
 * inspector.
 */
using UnityEngine;
using UnityEngine.Events;

public class MonobehaviourEventExposer : MonoBehaviour
{
    public UnityEvent onAwake;
    public UnityEvent onStart;
    public UnityEvent onDestroy;
    public UnityEvent onEnable;
    public UnityEvent onDisable;

    /// <summary>
    /// Unity calls Awake before OnEnable and Start, so onAwake listeners run first.
    /// </summary>
    void Awake()
    {
        onAwake?.Invoke();
    }

    void Start()
    {
        onStart?.Invoke();
    }

    void OnDestroy()
    {
        onDestroy?.Invoke();
    }

    void OnEnable()
    {
        onEnable?.Invoke();
    }

    void OnDisable()
    {
        onDisable?.Invoke();
    }
}
