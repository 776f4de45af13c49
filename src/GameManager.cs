/*
 * Keeps one GameManager alive across scene loads, reachable through Instance; any later copy
 * destroys itself.
 */
using UnityEngine;
using MLAPI.Transports;
using MLAPI.Logging;
using MLAPI;
using MLAPI.Transports.UNET;

public class GameManager : MonoBehaviour
{
    public static GameManager Instance;

    void Awake()
    {
        // Unity's == treats a destroyed instance as null, so a copy loaded later can take over.
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
        DontDestroyOnLoad(Instance);
    }


    void FixedUpdate()
    {
        
    }
}
