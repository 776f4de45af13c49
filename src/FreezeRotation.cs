using UnityEngine;

public class FreezeRotation : MonoBehaviour
{
    Quaternion rotation;
    // Start is called before the first frame update
    void Awake()
    {
        rotation = transform.rotation;
    }

    // Update is called once per frame
    void LateUpdate()
    {
        // Reapplies the world rotation captured in Awake after every Update, so parent turning
        // never rotates this object.
        transform.rotation = rotation;
    }
}
