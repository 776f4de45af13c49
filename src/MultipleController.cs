/*
 * Drives the local player and keeps the other clients in step. Update applies gravity, moves and
 * turns the player in one of two control modes, and toggles the cursor lock. FixedUpdate sends the
 * camera pitch and walk input to the server, which passes it on to every other client so that
 * remote copies can pose their camera and animation. Raise-hand follows the same server relay,
 * while mute changes only this instance.
 */
using MLAPI;
using UnityEngine;
using MLAPI.Messaging;
using System.IO;
using MLAPI.Serialization.Pooled;
using UnityEngine.UI;

public class MultipleController : NetworkedBehaviour
{
    public float MovementSpeed = 1;
    public float Gravity = 9.8f;
    public float horizontalSensitivity = 1;
    public float verticalSensitivity = 1;

    CharacterController characterController;

    Animator anim;

    [SerializeField]
    SpriteRenderer raisedHand;

    [SerializeField]
    SpriteRenderer muteIcon;

    /// <summary>
    /// Vertical fall speed. It is reset to 0 on the ground and otherwise loses Gravity per second,
    /// so after one second in the air it is about -9.8.
    /// </summary>
    float velocity = 0;

    float horizontal;
    float vertical;

    float xRotation;
    float yRotation;


    [SerializeField]
    Transform camParent;

    float camRot;

    public bool mouseMode = true;

    // Start is called before the first frame update
    void Start()
    {
        anim = this.gameObject.GetComponentInChildren<Animator>();
        if (!IsLocalPlayer)
        {
            Destroy(this.gameObject.GetComponentInChildren<Camera>().gameObject);
            return;
        }
        characterController = GetComponent<CharacterController>();
        easyMode = true;

    }

    // Update is called once per frame
    void Update()
    {
        if (!IsLocalPlayer)
            return;

        if (characterController.isGrounded)
        {
            velocity = 0f;
        }
        else
        {
            velocity -= (Gravity * Time.deltaTime);
            characterController.Move(new Vector3(0, velocity , 0) * Time.deltaTime);
        }
        // Reset every frame so that the animation and the network message carry 0 when no key is
        // held.
        vertical = 0;

        // Full mode strafes relative to the camera parent and uses the mouse for looking.
        if (!easyMode)
        {
            if (Input.GetButton("Horizontal") || Input.GetButton("Vertical"))
            {
                horizontal = Input.GetAxis("Horizontal") * MovementSpeed;
                vertical = Input.GetAxis("Vertical") * MovementSpeed;

                characterController.Move(((camParent.transform.right * horizontal) + (camParent.transform.forward * vertical)) * Time.deltaTime);
            }
            float horizontalCam = Input.GetAxis("Mouse X") * horizontalSensitivity;
            float verticalCam = Input.GetAxis("Mouse Y") * verticalSensitivity;
            yRotation += horizontalCam;
            xRotation -= verticalCam;
            xRotation = Mathf.Clamp(xRotation, -90, 90);

            transform.eulerAngles = new Vector3(0, yRotation, 0);
            camParent.transform.eulerAngles = new Vector3(xRotation, yRotation, 0);
        }
        else
        {
            if (Input.GetButton("Horizontal") || Input.GetButton("Vertical"))
            {
                // This local shadows the field, and horizontal input turns the player instead of
                // strafing. With sensitivity 1 and the key fully held, the turn is 30 degrees per
                // second.
                float horizontal = Input.GetAxis("Horizontal") * horizontalSensitivity;
                vertical = Input.GetAxis("Vertical") * MovementSpeed;

                characterController.Move((Vector3.zero + (camParent.transform.forward * vertical)) * Time.deltaTime);

                yRotation += horizontal * 30f * Time.deltaTime;

                transform.eulerAngles = new Vector3(0, yRotation, 0);
                // The camera pitch is forced to 0 in this mode.
                camParent.transform.eulerAngles = new Vector3(0, yRotation, 0);
            }
        }

        // mouseMode true means the cursor is currently locked, so the next press frees and shows
        // it.
        if (Input.GetKeyDown(KeyCode.LeftControl))
        {
            if (mouseMode)
            {
                Cursor.visible = true;
                Cursor.lockState = CursorLockMode.None;
            }
            else if (!mouseMode)
            {
                Cursor.visible = false;
                Cursor.lockState = CursorLockMode.Locked;
            }
            mouseMode = !mouseMode;
        }
    }

    void FixedUpdate()
    {
        // Runs on every instance before the local check, so remote copies animate from the
        // vertical value received by ClientChangeCamRotation.
        anim.SetInteger("WalkVelocity", (int)vertical);

        if (!IsLocalPlayer)
            return;

        // eulerAngles.x lies in the range 0 to 360, so a 30-degree upward pitch is sent as 330,
        // which fits in an Int16.
        camRot = camParent.eulerAngles.x;

        using (var stream = PooledBitStream.Get())
        using (var writer = PooledBitWriter.Get(stream))
        {
            writer.WriteInt16((short)camRot);
            // The fraction is dropped (0.7 becomes 0). A value of -1 is sent as byte 255 and read
            // back as sbyte -1.
            writer.WriteByte((byte)(sbyte)vertical);
            // The server relays the message and does not apply it itself.
            InvokeServerRpcPerformance(ServerChangeCamRotation, stream, "FragTransport");
        }
    }

    [ServerRPC]
    void ServerChangeCamRotation(ulong clientId, Stream stream)
    {
        // Forwards the same stream to every client except the sender, which has already applied
        // the state locally.
        InvokeClientRpcOnEveryoneExceptPerformance(ClientChangeCamRotation, clientId, stream, "FragTransport");
    }

    [ClientRPC]
    void ClientChangeCamRotation(ulong clientId, Stream stream)
    {
        using (var reader = PooledBitReader.Get(stream))
        {
            // The read order must match the write order in FixedUpdate: Int16 pitch first, then
            // the byte. Yaw and roll keep their local values.
            camParent.rotation = Quaternion.Euler(new Vector3(reader.ReadInt16(), camParent.eulerAngles.y, camParent.eulerAngles.z));
            vertical = (sbyte)reader.ReadByte();
        }
    }

    public void RaiseHand(bool raised)
    {
        // The parameter is the state before the toggle, so the icon and the sent bit are its
        // inverse.
        raisedHand.gameObject.SetActive(!raised);
        using (var stream = PooledBitStream.Get())
        using (var writer = PooledBitWriter.Get(stream))
        {
            writer.WriteBit(!raised);
            InvokeServerRpcPerformance(ServerRaiseHand, stream, "FragTransport");
        }
    }

    [ServerRPC]
    void ServerRaiseHand(ulong clientId, Stream stream)
    {
        InvokeClientRpcOnEveryoneExceptPerformance(ClientRaiseHand, clientId, stream, "FragTransport");
    }

    [ClientRPC]
    void ClientRaiseHand(ulong clientId, Stream stream)
    {
        using (var reader = PooledBitReader.Get(stream))
        {
            raisedHand.gameObject.SetActive(reader.ReadBit());
        }
    }


    public void Mute(bool muted)
    {
        // Unlike RaiseHand, nothing is sent here, so only this instance's icon changes.
        muteIcon.gameObject.SetActive(!muted);

        MicrophoneHandler mic = gameObject.GetComponent<MicrophoneHandler>();

        if (!muted)
        {
            mic.InitiateMicrophone(false);
        }
        else if (muted)
        {
            mic.InitiateMicrophone(true);
        }
    }

    /// <summary>
    /// Static, so all players share it. Start sets it to true for the local player.
    /// </summary>
    public static bool easyMode;

    public Toggle toggle;

    public void ChangeMode(bool newValue)
    {
        // newValue is not read; each call flips the shared flag.
        if (!easyMode)
        {
            easyMode = true;
        }
        else if (easyMode)
        {
            easyMode = false;
        }
    }

}
