/*
 * Drives the connection menu. A build with no graphics device starts a dedicated server at once;
 * otherwise the Host or Join buttons start networking and swap menuPanel for inApp. Disconnect
 * stops networking, destroys the persistent managers and reloads the scene to return to the menu.
 */
using UnityEngine;
using MLAPI;
using MLAPI.Transports.UNET;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using MLAPI.Transports;
using UnityEngine.Rendering;

public class MLAPIUI : NetworkedBehaviour
{
    public GameObject menuPanel;
    public GameObject inApp;
    public string innovationAddress = "203.0.113.10";


    InputField _IPInput;
    void Start()
    {
        if (SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null)
        {
            NetworkingManager.Singleton.StartServer();
        }
        else
        {
            _IPInput = menuPanel.GetComponentInChildren<InputField>();
        }   
    }

    public void Host()
    {
        NetworkingManager.Singleton.StartHost();
        menuPanel.SetActive(false);
        inApp.SetActive(true);
    }

    public void Join()
    {
        var transport = NetworkingManager.Singleton.GetComponent<UnetTransport>();
        // A fixed keyword, in any letter case, is replaced by innovationAddress before connecting.
        if (_IPInput.text.ToLower() == "innovation")
        {
            _IPInput.text = innovationAddress;
        }

        transport.ConnectAddress = _IPInput.text;
        var connection = NetworkingManager.Singleton.StartClient();
        // On failure the field shows an error placeholder and a pink tint, and the client that
        // started is stopped.
        if (connection.Success)
        {
            HopToRoom();
        }
        else
        {
            // Invalid IP
            _IPInput.placeholder.GetComponent<Text>().text = "Invalid Ip";
            _IPInput.text = "";
            ColorBlock cb = _IPInput.colors;
            cb.normalColor = new Color(1, 0.75f, 0.75f, 1);
            _IPInput.colors = cb;
            NetworkingManager.Singleton.StopClient();
        }
    }

    public void HopToRoom()
    {
        menuPanel.SetActive(false);
        inApp.SetActive(true);
    }


    public void Disconnect()
    {
        if (IsServer)
            UpnpNetworkManager.RemoveUpnp();
        // Host is tested first because a host is both server and client, so it must be stopped as
        // a host.
        if (IsHost)
        {
            NetworkingManager.Singleton.StopHost();
        }
        else if (IsClient)
        {
            NetworkingManager.Singleton.StopClient();
        }
        else if (IsServer)
        {
            NetworkingManager.Singleton.StopServer();
        }
        // Both managers are destroyed before the reload, so the scene creates fresh copies instead
        // of keeping the old ones.
        Destroy(FindObjectOfType<GameManager>().gameObject);
        Destroy(FindObjectOfType<NetworkingManager>().gameObject);
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }
}
