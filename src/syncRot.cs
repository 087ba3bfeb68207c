/*
 * Synchronizes only a ship's rotation, using the same send-and-relay pattern: authority clients
 * send message 107 every 0.05 s, and the server sends 106. The server's 107 handler checks
 * ownership, measures the delay and forwards the snapshot as 106 to every non-null connection.
 * Remote copies extrapolate each fresh snapshot by the combined delay. Large errors are then
 * closed by small direct rotations, and otherwise by a spring-damper torque scaled through the
 * inertia tensor.
 */
using UnityEngine;
using UnityEngine.Networking;

public class syncRot : NetworkBehaviour
{
    
    float timeStep;
    private bool isAI;
    
    Rigidbody rb;
    Quaternion lastRot;
    private bool freshRot;

    public Quaternion netRotation;
    public Vector3 netRotVelocity;
    /// <summary>
    /// Spring-damper tuning: stiffness is 9·frequency² and damping torque is 4.5·frequency·damping
    /// per unit of angular velocity.
    /// </summary>
    public float damping;
    public float frequency = 0.2f;
    /// <summary>
    /// Delay in ms that the server measured for the owner's packet; 0 for server-originated
    /// snapshots.
    /// </summary>
    public float timeStamp;
    public int unDecryptedTime;
    // Use this for initialization
    void Start ()
    {
        
        rb = gameObject.GetComponent<Rigidbody>();
        if (NetworkServer.active)
        {
            if (GetComponent<shipManager>().isAI)
            {
                isAI = true;
            }
        }
	}
	
	void FixedUpdate ()
    {
        // Unlike syncPos, an unowned non-AI ship on the server takes the receiving branch.
        if (hasAuthority || (isServer && isAI)) 
        {

            timeStep += Time.fixedDeltaTime;

            if (timeStep > 0.05f)
            {
                if (!isServer)
                {
                    shipRotationMsgClient2Serv rotation2aServ = new shipRotationMsgClient2Serv();
                    rotation2aServ.timeOut = NetworkTransport.GetNetworkTimestamp();
                    rotation2aServ.ship = gameObject;
                    rotation2aServ.rotation = transform.rotation;
                    rotation2aServ.rotVelocity = rb.angularVelocity;
                    NetworkManager.singleton.client.Send(107, rotation2aServ);
                }


                else
                {
                    shipRotationMsgServ2Client rotation2aClient = new shipRotationMsgServ2Client();
                    rotation2aClient.timeOut = NetworkTransport.GetNetworkTimestamp();
                    rotation2aClient.delayIn = 0;
                    rotation2aClient.ship = gameObject;
                    rotation2aClient.rotation = transform.rotation;
                    rotation2aClient.rotVelocity = rb.angularVelocity;
                    NetworkServer.SendToAll(106, rotation2aClient); // Sends to all regardless of authority

                }
                timeStep = 0;
            }
        }
        else
        {
            if (freshRot)
            {
                // On the server this stays 0 because the client-to-server delay is already in
                // timeStamp.
                int delayIn = 0;
                if (!isServer)
                {
                    
                    byte error;
                    delayIn = NetworkTransport.GetRemoteDelayTimeMS(NetworkManager.singleton.client.connection.hostId, NetworkManager.singleton.client.connection.connectionId, unDecryptedTime, out error);
                
                }
                // The combined server-side and client-side delay in ms is turned into seconds
                // before the target is advanced; angular velocity is in rad/s, Euler takes degrees.
                netRotation = Quaternion.Euler(Mathf.Rad2Deg * netRotVelocity * (timeStamp + delayIn) / 1000) * netRotation;           
                // If the target is still more than 10° away after extrapolation, this step turns
                // the body by at most 0.5° and copies the angular velocity instead of applying
                // torque.
                if (Quaternion.Angle(transform.rotation,netRotation) > 10)
                {
                    rb.MoveRotation(Quaternion.RotateTowards(transform.rotation, netRotation, 0.5f));
                    rb.angularVelocity = netRotVelocity;
                }
                else
                {
                    seekNetRot();
                }
                freshRot = false;
            }
            else
            {
                seekNetRot();
            }
        }
    }

    void seekNetRot()
    {
        // rb.angularVelocity is in world space, so the step rotation multiplies on the left to
        // turn the target about world axes.
        netRotation = Quaternion.Euler(netRotVelocity * Time.fixedDeltaTime * Mathf.Rad2Deg) * netRotation;
        Quaternion endRot = netRotation;
        // Example: with frequency 0.2, (1.2)² × 0.25 = 0.36 for stiffness, and beta = 0.9 ×
        // damping.
        float omega = 6 * frequency * (6 * frequency) * 0.25f;

        float beta = 4.5f * frequency * damping;
        Vector3 axis = Vector3.zero;
        float angleMag = 0;
        (endRot * Quaternion.Inverse(transform.localRotation)).ToAngleAxis(out angleMag, out axis);
        axis.Normalize();
        axis *= Mathf.Deg2Rad;
        Vector3 torque = omega * axis * angleMag - beta * rb.angularVelocity;

        // Rotates the torque into the inertia tensor's principal frame, scales each axis by its
        // inertia and rotates it back, so the spring acts like an angular acceleration independent
        // of mass distribution.
        Quaternion wInertia = rb.inertiaTensorRotation * transform.localRotation;
        torque = Quaternion.Inverse(wInertia) * torque;
        torque.Scale(rb.inertiaTensor);
        torque = wInertia * torque;

        rb.AddTorque(torque);

        // Beyond 5° of remaining error, the body is also turned directly by up to 0.1° each step.
        if (Quaternion.Angle(transform.rotation, netRotation) > 5)
        {
            rb.MoveRotation(Quaternion.RotateTowards(transform.rotation, netRotation, 0.1f));
        }
    }

    /// <summary>
    /// Ignores snapshots for ships without a local instance; otherwise it stores the target and raw
    /// timestamp for FixedUpdate.
    /// </summary>
    public static void OnShipRotationMsgServ2Client(NetworkMessage netMsg)
    {
        shipRotationMsgServ2Client rot = netMsg.ReadMessage<shipRotationMsgServ2Client>();
        if (rot.ship == null)
        {
            print("null ship");
            return;
        }
        rot.ship.GetComponent<syncRot>().netRotation = rot.rotation;
        rot.ship.GetComponent<syncRot>().netRotVelocity = rot.rotVelocity;
        rot.ship.GetComponent<syncRot>().timeStamp = rot.delayIn;
        rot.ship.GetComponent<syncRot>().unDecryptedTime = rot.timeOut;
        rot.ship.GetComponent<syncRot>().freshRot = true;
    }

    public static void OnShipRotationMsgClient2Serv(NetworkMessage netMsg)
    {
        // The outgoing timestamp is taken before the incoming message is read.
        shipRotationMsgServ2Client newPacket = new shipRotationMsgServ2Client();
        newPacket.timeOut = NetworkTransport.GetNetworkTimestamp();
        shipRotationMsgClient2Serv rot = netMsg.ReadMessage<shipRotationMsgClient2Serv>();
        // Only the ship's client authority owner may update it.
        if (!IsOwnedBy(rot.ship, netMsg.conn))
        {
            return;
        }
        byte error;
        int delayIn = NetworkTransport.GetRemoteDelayTimeMS(NetworkServer.serverHostId, netMsg.conn.connectionId, rot.timeOut, out error);
        rot.ship.GetComponent<syncRot>().netRotation = rot.rotation;
        rot.ship.GetComponent<syncRot>().netRotVelocity = rot.rotVelocity;
        rot.ship.GetComponent<syncRot>().timeStamp = delayIn;
        rot.ship.GetComponent<syncRot>().freshRot = true;
        newPacket.ship = rot.ship;
        newPacket.rotation = rot.rotation;
        newPacket.rotVelocity = rot.rotVelocity;
        newPacket.delayIn = delayIn;
        // The connections list can hold null slots, so each one is checked before sending.
        foreach (NetworkConnection conn in NetworkServer.connections)
        {
            if (conn != null)
            {
                NetworkServer.SendToClient(conn.connectionId, 106, newPacket);
            }
        }
    }
    private static bool IsOwnedBy(GameObject ship, NetworkConnection conn)
    {
        if (ship == null || conn == null)
        {
            return false;
        }
        NetworkIdentity identity = ship.GetComponent<NetworkIdentity>();
        return identity != null && identity.clientAuthorityOwner == conn;
    }

    private void UNetVersion()
    { }

    /// <summary>
    /// Returns no state data; rotation travels only in the custom messages.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        return false;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        return;
    }

    /// <summary>
    /// Field order in Serialize must match Deserialize. The timestamp is packed as an unsigned int
    /// and cast back on read.
    /// </summary>
    public class shipRotationMsgClient2Serv : MessageBase
    {
        public GameObject ship;
        public Quaternion rotation;
        public Vector3 rotVelocity;
        public int timeOut;
        public shipRotationMsgClient2Serv()
        {
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(ship);
            writer.Write(rotation);
            writer.Write(rotVelocity);
            writer.WritePackedUInt32((uint)timeOut);
        }

        public override void Deserialize(NetworkReader reader)
        {
            ship = reader.ReadGameObject();
            rotation = reader.ReadQuaternion();
            rotVelocity = reader.ReadVector3();
            timeOut = (int)reader.ReadPackedUInt32();
        }
    }

    /// <summary>
    /// Adds delayIn, written before timeOut, to the client message's layout.
    /// </summary>
    public class shipRotationMsgServ2Client : MessageBase
    {
        public GameObject ship;
        public Quaternion rotation;
        public Vector3 rotVelocity;
        public int delayIn;
        public int timeOut;

        public shipRotationMsgServ2Client()
        {
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(ship);
            writer.Write(rotation);
            writer.Write(rotVelocity);
            writer.WritePackedUInt32((uint)delayIn);
            writer.WritePackedUInt32((uint)timeOut);
        }

        public override void Deserialize(NetworkReader reader)
        {
            ship = reader.ReadGameObject();
            rotation = reader.ReadQuaternion();
            rotVelocity = reader.ReadVector3();
            delayIn = (int)reader.ReadPackedUInt32();
            timeOut = (int)reader.ReadPackedUInt32();
        }
    }
}
