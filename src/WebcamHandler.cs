/*
 * Streams the local player's webcam to the other clients. The local instance opens the device,
 * shows it on its mesh and on a tagged canvas image, and runs a self-restarting coroutine that
 * encodes each frame as JPEG, compresses it with CLZF2 and sends it to the server. The server
 * forwards each frame to every other client, which decodes it into a texture on that player's
 * mesh. Remote instances find their target mesh through a child tagged WebcamTarget.
 */
using MLAPI;
using MLAPI.Messaging;
using MLAPI.Serialization.Pooled;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using UnityEngine.iOS;
using UnityEngine.UI;

public class WebcamHandler : NetworkedBehaviour
{
    private WebCamTexture webcamTexture;

    /// <summary>
    /// The requested resolution is 256 by 256, the send interval is 1/12 s (about 0.083 s), and the
    /// JPEG quality is 20 on a 1 to 100 scale.
    /// </summary>
    int WEBCAM_WIDTH = 256;
    int WEBCAM_HEIGHT = 256;
    int FRAMES_PER_SECOND = 12;
    int JPG_QUALITY = 20;

    [SerializeField]
    private MeshRenderer webcamTargetMesh;

    private RawImage canvasWebcam;
    void Start()
    {
        if (IsLocalPlayer)
        {
            SetupWebcamDevice();
            webcamTargetMesh.material.mainTexture = webcamTexture;
        }
        else if (!IsLocalPlayer)
        {
            // If several children carry the tag, the last one wins.
            for (int i = 0; i < transform.childCount; i++)
            {
                if (transform.GetChild(i).tag == "WebcamTarget")
                {
                    webcamTargetMesh = transform.GetChild(i).GetComponent<MeshRenderer>();
                }
            }
        }

    }

    // Update is called once per frame
    void FixedUpdate()
    {
        // Frees unreferenced assets every physics step; each sent or received frame creates a new
        // Texture2D.
        Resources.UnloadUnusedAssets();
    }

    IEnumerator SendFrame()
    {
        yield return new WaitForSeconds(1f / FRAMES_PER_SECOND);
        // Frames are skipped while the device is not playing, but the loop keeps running.
        if (webcamTexture.isPlaying == true)
        {
            Texture2D texImage = WebcamTexToTex2d(webcamTexture);
            using (var stream = PooledBitStream.Get())
            using (var writer = PooledBitWriter.Get(stream))
            {
                byte[] compressedData = CLZF2.Compress(texImage.EncodeToJPG(JPG_QUALITY));
                texImage = null;
                writer.WriteByteArray(compressedData);
                InvokeServerRpcPerformance(ServerFrameReceivedRPC, stream, "WebcamTransport");
            }
        }
        // Starts the next iteration, so roughly one frame is sent every 1/12 s for as long as this
        // component runs coroutines.
        StartCoroutine(SendFrame());
    }

    //SERVER

    [ServerRPC(RequireOwnership = false)]
    void ServerFrameReceivedRPC(ulong clientId, Stream stream)
    {
        InvokeClientRpcOnEveryoneExceptPerformance(ClientFrameReceivedRPC, clientId, stream, "WebcamTransport");
    }

    //CLIENT
    [ClientRPC]
    public void ClientFrameReceivedRPC(ulong clientId, Stream stream)
    {
        //GENERATE TEXTURE AND DO STUFF
        Texture2D texImage = new Texture2D(WEBCAM_WIDTH, WEBCAM_HEIGHT, TextureFormat.RGB24, false);
        using (var reader = PooledBitReader.Get(stream))
        {
            byte[] data = reader.ReadByteArray(null);
            byte[] uncompressedData = CLZF2.Decompress(data);
            // LoadImage resizes the texture to the decoded image, so the initial 256 by 256 size
            // is replaced.
            texImage.LoadImage(uncompressedData);
        }
        webcamTargetMesh.material.mainTexture = texImage;
        Resources.UnloadAsset(texImage);
    }

    private void SetupWebcamDevice()
    {
        // The device may deliver a different size or frame rate than requested; the 15 is the
        // requested frame rate.
        webcamTexture = new WebCamTexture(WEBCAM_WIDTH, WEBCAM_HEIGHT, 15);
        webcamTexture.Play();
        SetWebcamToCanvas();
        StartCoroutine(SendFrame());
    }

    private void SetWebcamToCanvas()
    {
        // Needs an object tagged LocalCamera that has a RawImage in the scene.
        canvasWebcam = GameObject.FindGameObjectWithTag("LocalCamera").GetComponent<RawImage>();
        canvasWebcam.color = Color.white;
        canvasWebcam.texture = webcamTexture;
    }

    public Texture2D WebcamTexToTex2d(WebCamTexture _webtex)
    {
        // The size comes from the field and the pixels from the argument; the sizes match because
        // the only caller passes that same field.
        var tex = new Texture2D(webcamTexture.width, webcamTexture.height, TextureFormat.RGB24, false);
        tex.SetPixels32(_webtex.GetPixels32());
        return tex;
    }

    void OnDisable()
    {
        // Releases the camera device when the component is disabled or the application quits.
        if (webcamTexture != null)
            webcamTexture.Stop();
    }

    void OnApplicationQuit()
    {
        if (webcamTexture != null)
            webcamTexture.Stop();
    }
}
