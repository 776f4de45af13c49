/*
 * Removes this object at load when there is no graphics device, as on a headless server.
 */
using UnityEngine;
using MLAPI;
using UnityEngine.Rendering;

public class DeleteForServer : MonoBehaviour
{
    void Awake()
    {
        if (SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null)
        {
            Destroy(gameObject);
        }
    }
}
