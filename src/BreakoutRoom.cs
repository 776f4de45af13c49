/*
 * A trigger volume that sets player voice volumes so the local player hears only those on its own
 * side of the boundary. Both handlers update the playersInRoom roster and the localPlayerInside
 * flag, then set each player's child AudioSource to 1 (audible) or 0 (muted). Every player object
 * is expected to carry a NetworkedObject and a child AudioSource.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MLAPI;

public class BreakoutRoom : NetworkedBehaviour
{
    /// <summary>
    /// True while the local player's collider is inside this room; only the trigger handlers set
    /// it.
    /// </summary>
    public bool localPlayerInside;
    /// <summary>
    /// Players inside this room's trigger; each room instance keeps its own list.
    /// </summary>
    List<GameObject> playersInRoom = new List<GameObject>();

    private void OnTriggerEnter(Collider other)
    {
        NetworkedObject networkedObject = null;
        // The roster is updated first, so the newcomer counts as inside when volumes are
        // recomputed.
        if (other.CompareTag("Player"))
        {
            playersInRoom.Add(other.gameObject);
            other.gameObject.TryGetComponent(out networkedObject);
            if (networkedObject != null && networkedObject.IsLocalPlayer)
            {
                localPlayerInside = true;
            }

            // Local player inside: room occupants other than the local player become audible and
            // everyone else is muted. With local A and remote B inside and C outside, B goes to 1
            // and C to 0.
            if (localPlayerInside)
            {
                List<GameObject> playersOutside = GameObject.FindGameObjectsWithTag("Player").ToList();
                foreach (GameObject player in playersInRoom)
                {
                    playersOutside.Remove(player);
                    if (!player.GetComponent<NetworkedObject>().IsLocalPlayer)
                    {
                        player.GetComponentInChildren<AudioSource>().volume = 1f;
                    }
                }
                foreach (GameObject player in playersOutside)
                {
                    player.GetComponentInChildren<AudioSource>().volume = 0f;
                }
                if (!networkedObject.IsLocalPlayer)
                {
                    other.GetComponentInChildren<AudioSource>().volume = 1f;
                }
            }
            else
            {
                // Local player outside: the occupants, now including the newcomer, are all muted.
                foreach (GameObject player in playersInRoom)
                {
                    player.GetComponentInChildren<AudioSource>().volume = 0f;
                }
                other.GetComponentInChildren<AudioSource>().volume = 0f;
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        NetworkedObject networkedObject = null;
        if (other.CompareTag("Player"))
        {
            playersInRoom.Remove(other.gameObject);
            other.gameObject.TryGetComponent(out networkedObject);
            if (networkedObject != null && networkedObject.IsLocalPlayer)
            {
                localPlayerInside = false;
            }

            // Local player still inside: the leaver is now an outsider and is muted with the
            // others.
            if (localPlayerInside)
            {
                List<GameObject> playersOutside = GameObject.FindGameObjectsWithTag("Player").ToList();
                foreach (GameObject player in playersInRoom)
                {
                    playersOutside.Remove(player);
                }
                foreach (GameObject player in playersOutside)
                {
                    player.GetComponentInChildren<AudioSource>().volume = 0f;
                }
                other.GetComponentInChildren<AudioSource>().volume = 0f;
            }
            else
            {
                // Remote players are first restored to full volume, then those still inside are
                // muted again, so only outsiders stay audible.
                foreach (GameObject player in GameObject.FindGameObjectsWithTag("Player"))
                {
                    if (!player.GetComponent<NetworkedObject>().IsLocalPlayer)
                    {
                        player.GetComponentInChildren<AudioSource>().volume = 1f;
                    }
                }
                foreach (GameObject player in playersInRoom)
                {
                    player.GetComponentInChildren<AudioSource>().volume = 0f;
                }
                if (!networkedObject.IsLocalPlayer)
                {
                    other.GetComponentInChildren<AudioSource>().volume = 1f;
                }
            }
        }
    }
}
