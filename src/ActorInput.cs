/*
 * Fills the per-frame input fields that other components read. For the player it reads legacy
 * Input axes and keys each frame and rotates movement by the main camera's yaw; for other actors
 * the fields keep whatever values they already hold. Every actor then accumulates look angles from
 * aimInput and gathers nearby interactables sorted by distance, using the nearest one on an
 * interact click. Input is zeroed whenever the game is paused or not in the Game state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class ActorInput : ActorComponent
{
    public Vector3 moveInput;
    public Vector3 aimInput;
    public Vector3 lookAngles;
    public bool punchHold;
    public bool punchClick;
    public bool kickHold;
    public bool kickClick;
    public bool blockHold;
    public bool blockClick;
    public bool interactClick;
    public bool interactHold;
    public bool dive;

    public List<IInteractable> interactables = new List<IInteractable>();
    private Collider[] interactableSearchBuffer = new Collider[16];

    /// <summary>
    /// The -1 on y makes upward mouse movement decrease lookAngles.x.
    /// </summary>
    public static Vector2 mouseSens = new Vector2(1f, -1f);

    private void Awake()
    {
        GameManager.OnGameStateChange += OnGameStateChange;
    }


    private void OnDestroy()
    {
        GameManager.OnGameStateChange -= OnGameStateChange;
    }

    private void OnGameStateChange(GameState state)
    {
        if (GameManager.gameState != GameState.Game)
        {
            ResetInput();
        }
    }

    private void Update()
    {
        if (GameModeBase.isPaused || GameManager.gameState != GameState.Game)
        {
            ResetInput();
            return;
        }


        if (actor.isPlayer)
        {
            // Rotating by camera yaw makes forward input point away from the camera; without a
            // main camera, yaw 0 is used.
            var cameraRotation = Quaternion.Euler(0, Camera.main?.transform.eulerAngles.y ?? 0f, 0);
            moveInput = cameraRotation *
                        new Vector3(Input.GetAxis("Horizontal"), 0f, Input.GetAxis("Vertical"));
            // Stops diagonal input exceeding length 1; for example, (1,0,1) becomes about
            // (0.71,0,0.71).
            moveInput = Vector3.ClampMagnitude(moveInput, 1f);
            aimInput = new Vector2(Input.GetAxis("Mouse X") * mouseSens.x,
                Input.GetAxis("Mouse Y") * mouseSens.y);
            punchHold = Input.GetKey(KeyCode.Mouse0);
            punchClick = Input.GetKeyDown(KeyCode.Mouse0);
            kickHold = Input.GetKey(KeyCode.Mouse1);
            kickClick = Input.GetKeyDown(KeyCode.Mouse1);
            blockHold = Input.GetKey(KeyCode.F);
            blockClick = Input.GetKeyDown(KeyCode.F);
            // interact button
            interactHold = Input.GetKey(KeyCode.E);
            interactClick = Input.GetKeyDown(KeyCode.E);
            // dive
            dive = Input.GetKeyDown(KeyCode.Space);
        }

        lookAngles.y += actor.input.aimInput.x;
        // Yaw wraps into 0..360, while pitch is clamped below.
        lookAngles.y = Mathf.Repeat(lookAngles.y, 360);
        lookAngles.x += actor.input.aimInput.y;
        // Limit vertical look angle.
        lookAngles.x = Mathf.Clamp(lookAngles.x, -70, 70);


        interactables.Clear();
        Vector3 sortPoint = actor.viewTarget.position;
        // Queries all layers in a 0.6 radius around viewTarget and sees at most 16 colliders.
        var count = Physics.OverlapSphereNonAlloc(actor.viewTarget.position, 0.6f,
            interactableSearchBuffer);
        if (count > 0)
        {
            for (int i = 0; i < count; i++)
            {
                var inter = interactableSearchBuffer[i].GetComponentInParent<IInteractable>();
                if (inter != null)
                {
                    interactables.Add(inter);
                }
            }

            // Nearest interactPosition comes first, so index 0 is the one an interact click uses.
            // An interactable with several colliders can appear more than once.
            interactables.Sort((a, b) =>
            {
                var aDist = Vector3.Distance(a.interactPosition, sortPoint);
                var bDist = Vector3.Distance(b.interactPosition, sortPoint);
                return aDist.CompareTo(bDist);
            });
        }

        if (interactables.Count > 0 && interactClick)
        {
            interactables[0].Interact();
        }
    }

    private void ResetInput()
    {
        moveInput = Vector3.zero;
        aimInput = Vector3.zero;
        punchHold = false;
        punchClick = false;
        kickHold = false;
        kickClick = false;
        blockHold = false;
        blockClick = false;
        interactHold = false;
        interactClick = false;
        dive = false;
    }

    /// <summary>
    /// Clears input when control changes hands; unlike ResetInput, it leaves aimInput and dive as
    /// they are.
    /// </summary>
    public override void OnMarkedAsPlayer(bool isPlayer)
    {
        base.OnMarkedAsPlayer(isPlayer);
        moveInput = Vector3.zero;
        punchHold = false;
        punchClick = false;
        kickHold = false;
        kickClick = false;
        blockHold = false;
        blockClick = false;
        interactHold = false;
        interactClick = false;
    }
}
