/*
 * Teleports the local player to fixed world positions, finding the player through the main
 * camera's root on first use.
 */
using UnityEngine;

public class Minimovement : MonoBehaviour
{
    GameObject player;

    public void EntranceTP()
    {
        if (player == null)
            GetPlayer();

        
        // The position is overwritten directly, with y always 0 for every destination.
        player.transform.position = new Vector3(0, 0, 0);
    }

    public void ConfTP()
    {
        if (player == null)
            GetPlayer();


        player.transform.position = new Vector3(42, 0, 18);
    }

    public void BrkTP()
    {
        if (player == null)
            GetPlayer();


        player.transform.position = new Vector3(-4, 0, 27);
    }

    public void GalTP()
    {
        if (player == null)
            GetPlayer();


        player.transform.position = new Vector3(42, 0, 27);
    }

    private void GetPlayer()
    {
        // The root of the main camera's hierarchy is taken as the player object.
        player = Camera.main.transform.root.gameObject;
    }

}
