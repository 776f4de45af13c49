/*
 * Moves the owning player relative to the main camera and applies gravity through a
 * CharacterController. Non-owner instances skip both Start and Update, so their fields stay unset.
 */
using MLAPI;
using UnityEngine;

public class PlayerController : NetworkedBehaviour
{
    public float MovementSpeed = 1;
    public float Gravity = 9.8f;

    CharacterController characterController;

    float velocity = 0;

    Camera cam;
    
    float horizontal;
    float vertical;

    // Start is called before the first frame update
    void Start()
    {
        if (!IsOwner) return;
        characterController = GetComponent<CharacterController>();
        // The camera is cached once, so movement follows the camera that is main at Start.
        cam = Camera.main;
    }

    // Update is called once per frame
    void Update()
    {
        if (!IsOwner)
            return;


        if (Input.GetButton("Horizontal") || Input.GetButton("Vertical"))
        {
            horizontal = Input.GetAxis("Horizontal") * MovementSpeed;
            vertical = Input.GetAxis("Vertical") * MovementSpeed;

            // Input is scaled by MovementSpeed and applied along the camera's right and forward
            // axes, including any pitch.
            characterController.Move(((cam.transform.right * horizontal) + (cam.transform.forward * vertical)) * Time.deltaTime);
        }

        //Gravedad
        if (characterController.isGrounded)
        {
            velocity = 0f;
        }
        else
        {
            // Fall speed grows by Gravity per second until the controller reports ground, then
            // resets to 0.
            velocity -= (Gravity * Time.deltaTime);
            characterController.Move(new Vector3(0, velocity, 0) * Time.deltaTime);
        }

        

    }
}
