/*
 * Runs Unity gameplay scripts under xUnit by stepping the engine frame by frame with a chosen
 * input axis held. Player<T> builds a player with a camera rig around script T. Host<T> hands
 * Player<T> to a NetworkingManager as the prefab and starts a host. It then runs one frame and
 * passes the spawned player's transform to the test. It stops the host and destroys the manager
 * afterwards, even when an assertion throws.
 */
using System;
using System.IO;
using System.Net.Sockets;
using MLAPI;
using MLAPI.Transports.UNET;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class ScriptTests
{
    /// <summary>
    /// Holds one axis at the value for the given number of frames, then releases it so later steps
    /// start from rest. Other axes, such as Mouse X, must be reset by the caller.
    /// </summary>
    static void Frames(int count, string axis = "Vertical", float value = 0)
    {
        Input.SetAxis(axis, value);
        for (int i = 0; i < count; i++)
            Engine.Frame();
        Input.SetAxis(axis, 0);
    }

    static GameObject Child(string name, Transform parent, string tag = "Untagged")
    {
        var child = new GameObject(name) { tag = tag };
        child.transform.parent = parent;
        return child;
    }

    // A player prefab holding script T: the root one unit above the ground, a camera parent and the main camera.
    static GameObject Player<T>() where T : Component
    {
        var player = new GameObject("Player");
        player.transform.position = new Vector3(0, 1, 0);
        player.AddComponent<NetworkedObject>();
        player.AddComponent<CharacterController>();
        var camParent = Child("CamParent", player.transform);
        Child("Camera", camParent.transform, "MainCamera").AddComponent<Camera>();
        var script = player.AddComponent<T>();
        // The field is private, so it is set through reflection; the null-conditional skips
        // scripts that declare no such field.
        typeof(T).GetField("camParent", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.SetValue(script, camParent.transform);
        return player;
    }

    // Hosts on the networking replacement, which spawns the player, and tests it once the frames have started it.
    static void Host<T>(Action<Transform> test) where T : Component
    {
        var network = new GameObject("NetworkManager");
        network.AddComponent<UnetTransport>();
        var manager = network.AddComponent<NetworkingManager>();
        // The factory method itself is assigned, not a built object.
        manager.PlayerPrefab = Player<T>;
        manager.StartHost();
        // One frame lets the spawned player start before the test inspects it.
        Frames(1);
        try
        {
            test(Object.FindObjectOfType<NetworkedObject>().transform);
        }
        finally
        {
            // Runs in finally so a failed assertion cannot leave a host running into the next
            // test.
            manager.StopHost();
            Object.Destroy(network);
        }
    }

    [Fact]
    public void JoinCodesTurnAddressesIntoHexAndBack()
    {
        var hud = new HudJoinCode();
        // Each octet becomes two hex digits: 192 is C0, 168 is A8, 0 is 00, 1 is 01.
        Assert.Equal("C0A80001", hud.AddressToCode("192.168.0.1"));
        Assert.Equal("192.168.0.1", hud.CodeToAddress("C0A80001"));
    }

    [Fact]
    public void PlayerControllerWalksTheOwnerAlongTheCameraAndFallsToTheGround()
    {
        Host<PlayerController>(player =>
        {
            // A yaw of 90 points the camera along +x, so forward input should move the player
            // along x rather than z.
            Camera.main.transform.eulerAngles = new Vector3(0, 90, 0);
            Frames(10, "Vertical", 1);
            // The player starts at y 1 and has dropped to about 0.74 after ten frames.
            Assert.Equal(0.74, player.position.y, 2);
            Frames(40, "Vertical", 1);
            Assert.Equal(1, player.position.x, 2);
            Assert.Equal(0, player.position.y, 2);
            Assert.Equal(0, player.position.z, 2);
        });
    }

    [Fact]
    public void MouseHandlerTurnsBodyAndCameraWithinNinetyDegreesAndCopiesLoseTheirCamera()
    {
        Host<MouseHandler>(player =>
        {
            Input.SetAxis("Mouse X", 2);
            Frames(25, "Mouse Y", 5);
            Input.SetAxis("Mouse X", 0);
            // Yaw is 2 per frame over 25 frames, giving 50. Pitch asks for 125 but stops at 90
            // upward, which reads back as 270.
            Assert.Equal(50, player.eulerAngles.y, 1);
            Assert.Equal(270, player.GetChild(0).eulerAngles.x, 1);
        });
        // This copy is built outside the host and never spawned, so after a frame it should have
        // no camera.
        var copy = Player<MouseHandler>();
        Frames(1);
        Assert.Null(copy.GetComponentInChildren<Camera>());
        Object.Destroy(copy);
    }

    [Fact]
    public void PlayerMovementMovesTheLocalAvatarWithTheAxesThroughTheServer()
    {
        using var other = new TcpClient();
        Host<PlayerMovement>(player =>
        {
            other.Connect("127.0.0.1", 7777);
            // Gives the second connection time to be accepted before input starts.
            System.Threading.Thread.Sleep(200);
            Frames(50, "Horizontal", 1);
            Assert.Equal(1, player.position.x, 2);
        });
        // ReadToEnd returns only once the stream ends, so this reads everything sent before the
        // host stopped.
        Assert.Contains("RpcMove", new StreamReader(other.GetStream()).ReadToEnd());
    }

    [Fact]
    public void PlayerMovementMlapiMovesTheAvatarThroughTheServerAndClientRpcs()
    {
        Host<PlayerMovementMlapi>(player =>
        {
            Frames(50, "Vertical", 1);
            Assert.Equal(1, player.position.z, 2);
        });
    }

    [Fact]
    public void BillboardFacesTheWayTheMainCameraLooksAndFreezeRotationKeepsTheFirstRotation()
    {
        var camera = new GameObject("Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        camera.transform.eulerAngles = new Vector3(20, 90, 0);
        var board = new GameObject("Board");
        board.AddComponent<Billboard>();
        var frozen = new GameObject("Frozen");
        frozen.transform.eulerAngles = new Vector3(0, 45, 0);
        frozen.AddComponent<FreezeRotation>();
        frozen.transform.eulerAngles = new Vector3(0, 90, 0);
        Frames(1);
        // The camera's 20 degree pitch is not copied: the board faces +x and stays level.
        Assert.Equal(1, board.transform.forward.x, 2);
        Assert.Equal(0, board.transform.forward.y, 2);
        // The 90 set after adding the component is undone; the 45 held at that moment wins.
        Assert.Equal(45, frozen.transform.eulerAngles.y, 1);
        Object.Destroy(camera);
        Object.Destroy(board);
        Object.Destroy(frozen);
    }
}
