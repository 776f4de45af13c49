/*
 * Lets the local player recolour the avatar with number keys 1 to 8 and mirrors the choice on
 * other clients. A key press paints body and head locally, then sends the digit as one byte to the
 * server. The server forwards it to every client except the sender, and each receiver looks the
 * byte up in the same table and paints its copy of this avatar.
 */
using System.Collections.Generic;
using UnityEngine;
using MLAPI;
using MLAPI.Messaging;
using MLAPI.Serialization.Pooled;

public class ColorAvatar : NetworkedBehaviour
{
    [SerializeField] MeshRenderer headMesh;
    /// <summary>
    /// Maps each Colors value to a fixed colour; filled in Awake before any lookup.
    /// </summary>
    Dictionary<Colors, Color32> colorDict = new Dictionary<Colors, Color32>();

    void Awake()
    {
        #region ColorDictionary
        colorDict.Add(Colors.Blue, new Color32(0, 102, 161, 255));
        colorDict.Add(Colors.Black, new Color32(35, 31, 32, 255));
        colorDict.Add(Colors.Grey, new Color32(191, 191, 191, 255));
        colorDict.Add(Colors.Cyan, new Color32(0, 178, 169, 255));
        colorDict.Add(Colors.Magenta, new Color32(166, 38, 170, 255));
        colorDict.Add(Colors.Purple, new Color32(102, 57, 183, 255));
        colorDict.Add(Colors.Yellow, new Color32(174, 164, 0, 255));
        colorDict.Add(Colors.Orange, new Color32(255, 99, 25, 255));
        #endregion
    }

    void Update()
    {
        if (!IsLocalPlayer)
        {
            return;
        }
        numberInput();
    }

    private void numberInput()
    {
       // The eight GetKeyDown checks run only on frames where some key is held.
       if (Input.anyKey)
       {
            for (int i = 1; i <= 8; i++)
            {
                // The digit is cast straight to Colors, so pressing 5 selects Colors.Magenta; enum
                // values 1 to 8 match the loop bounds.
                if (Input.GetKeyDown(i.ToString()))
                {
                    Color32 color;
                    colorDict.TryGetValue((Colors)i, out color);
                    gameObject.GetComponent<SkinnedMeshRenderer>().material.color = color;
                    headMesh.material.color = color;
                    using (PooledBitStream stream = PooledBitStream.Get())
                    {
                        using (PooledBitWriter writer = PooledBitWriter.Get(stream))
                        {
                            writer.WriteByte((byte)i);
                            InvokeServerRpcPerformance(ServerSendCharacterColor, stream, "FragTransport");
                        }
                    }
                }
            }
       }
    }

    [ServerRPC]
    void ServerSendCharacterColor(ulong clientId, System.IO.Stream stream)
    {
        // The sender is skipped because it already applied the colour before sending.
        InvokeClientRpcOnEveryoneExceptPerformance(ClientSetCharacterColor, clientId, stream, "FragTransport");
    }

    [ClientRPC]
    void ClientSetCharacterColor(ulong clientId, System.IO.Stream stream)
    {
        using (PooledBitReader reader = PooledBitReader.Get(stream))
        {
            Color32 color;
            // A byte outside 1 to 8 is not in the table and leaves color at its default.
            colorDict.TryGetValue((Colors)reader.ReadByte(), out color);
            gameObject.GetComponent<SkinnedMeshRenderer>().material.color = color;
            headMesh.material.color = color;
        }
    }

    private enum Colors
    {
        Blue = 1, Black = 2, Grey = 3, Cyan = 4, Magenta = 5, Purple = 6, Yellow = 7, Orange = 8,
    }
}
