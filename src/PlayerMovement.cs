/*
 * Sends the local player's raw input to the server while a key is held. The server relays it to
 * every client, including the sender, and each client moves its copy.
 */
using MLAPI;
using MLAPI.Messaging;
using MLAPI.Serialization.Pooled;
using UnityEngine;


public class PlayerMovement : NetworkedBehaviour
{
    [SerializeField] private Vector3 horizontalVelocity;

    void FixedUpdate()
    {
    if (!IsLocalPlayer){
        return;
    }

    horizontalVelocity = Vector3.zero;

    if(Input.GetButton("Horizontal") ||  Input.GetButton("Vertical")){
    // Raw axes give -1, 0 or 1 per axis, with no smoothing.
    horizontalVelocity = new Vector3(Input.GetAxisRaw("Horizontal"), 0, Input.GetAxisRaw("Vertical"));
    InvokeServerRpc(CmdMove, horizontalVelocity);

    }
    
    }

    [ServerRPC]
    private void CmdMove(Vector3 v){
    InvokeClientRpcOnEveryone(RpcMove, v);
    }

    [ClientRPC]
    private void RpcMove(Vector3 v){
    // Moves in local space by v times the receiving frame's deltaTime.
    transform.Translate(v * Time.deltaTime);
    }
}
