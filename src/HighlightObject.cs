/*
 * Outlines the PickableItem at the centre of the local player's view within 5 units, and clears
 * every outline when the ray hits nothing.
 */
using MLAPI;
using UnityEngine;

public class HighlightObject : NetworkedBehaviour
{
    public Camera characterCamera;
    // Update is called once per frame
    void Update()
    {
        if (!IsLocalPlayer) return;

        Highlight();
    }

    public void Highlight()
    {
        //Raycast Select
        if (Physics.Raycast(characterCamera.ViewportPointToRay(Vector3.one * 0.5f), out RaycastHit hit, 5f))
        {
            PickableItem po = hit.transform.GetComponent<PickableItem>();

            if (po != null)
            {
                po.EnableOutline();
            }
        }
        else
        {
            // Outlines are cleared only on a miss, so looking at a non-pickable collider leaves
            // earlier outlines on.
            PickableItem[] outlinedObjects = GameObject.FindObjectsOfType<PickableItem>();
            for (int i = 0; i < outlinedObjects.Length; i++)
            {
                outlinedObjects[i].DisableOutline();
            }
        }
    }
}
