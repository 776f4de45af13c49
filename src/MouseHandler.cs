/*
 * Mouse look for the local player: yaw turns the body, and pitch plus yaw turn the camera parent.
 * Remote copies lose their camera so that only one camera stays in the scene.
 */
using MLAPI;
using UnityEngine;

public class MouseHandler : NetworkedBehaviour
{
    public float horizontalSpeed = 1;
    public float verticalSpeed = 1;

    float xRotation;
    float yRotation;

    [SerializeField]
    Transform camParent;

    // Start is called before the first frame update
    void Start()
    {
        if (!IsLocalPlayer)
        {
            Destroy(this.gameObject.GetComponentInChildren<Camera>().gameObject);
            return;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (!IsLocalPlayer)
            return;

        float horizontal = Input.GetAxis("Mouse X") * horizontalSpeed;
        float vertical = Input.GetAxis("Mouse Y") * verticalSpeed;

        yRotation += horizontal;
        // Subtracted so that moving the mouse up, a positive Mouse Y, tilts the view upward.
        xRotation -= vertical ;

        // Clamped to ±90 degrees so the view cannot flip over the vertical.
        xRotation = Mathf.Clamp(xRotation, -90, 90);

        transform.eulerAngles = new Vector3(0, yRotation, 0);
        camParent.transform.eulerAngles = new Vector3(xRotation, yRotation, 0);
    }
}
