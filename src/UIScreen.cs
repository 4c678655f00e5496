/*
 * Base screen that shows and hides by toggling its Canvas, starting hidden from Awake.
 * activeFrames is zeroed on every Update and on Hide.
 */
using UnityEngine;


public class UIScreen : MonoBehaviour
{
    private Canvas canvas;
    protected int activeFrames = 0;

    protected virtual void Awake()
    {
        canvas = GetComponent<Canvas>();
        Hide();
    }

    protected virtual void Update()
    {
        activeFrames = 0;
    }

    public virtual void Show()
    {
        canvas.enabled = true;
    }

    public virtual void Hide()
    {
        canvas.enabled = false;
        activeFrames = 0;
    }
}
