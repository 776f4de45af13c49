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

    horizontalVelocity = Vector2.zero;

    if(Input.GetButton("Horizontal") ||  Input.GetButton("Vertical")){
    horizontalVelocity = new Vector3(Input.GetAxisRaw("Horizontal"), 0, Input.GetAxisRaw("Vertical"));
    CmdMove();

    }
    
    }

    [ServerRPC]
    private void CmdMove(){
    RpcMove();
    }

    [ClientRPC]
    private void RpcMove(){
    transform.Translate(horizontalVelocity * Time.deltaTime);
    }
}
