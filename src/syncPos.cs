/*
 * Keeps a networked ship's rigidbody position and rotation matched across server and clients by
 * exchanging snapshots of pose, velocity and angular velocity. The driving instance samples its
 * rigidbody every fixed step and sends a snapshot once about 0.1 s has built up. A client sends
 * message 102 to the server, and the server broadcasts message 101. The server's 102 handler
 * checks ownership, measures the delay and rebroadcasts the snapshot as 101. Receivers store the
 * snapshot in the net* fields and set freshPos. FixedUpdate then extrapolates once by the measured
 * delay and steers the rigidbody toward the moving target with proportional-derivative velocity
 * changes, teleporting when the target is far off.
 */
using UnityEngine;
using UnityEngine.Networking;

public class syncPos : NetworkBehaviour
{

    /// <summary>
    /// Target pose that remote copies steer toward. The angular velocity comes from
    /// rb.angularVelocity, so it is in rad/s. On the driving instance the pose is overwritten each
    /// step with the live transform.
    /// </summary>
    public Quaternion netRotation;
    public Vector3 netRotVelocity;

    public Vector3 netPosition;
    public Vector3 netVelocity;

    /// <summary>
    /// Delay in ms that the server measured for the owner's packet, carried as delayIn. It is 0 for
    /// packets the server itself originates.
    /// </summary>
    public float timeStamp;
    private double messageTime;
    /// <summary>
    /// Seconds since the last send; reset to 0 after each send.
    /// </summary>
    private float timeStep;
    /// <summary>
    /// Raw NetworkTransport timestamp from the server's packet, turned into a delay only on clients
    /// through GetRemoteDelayTimeMS.
    /// </summary>
    public int unDecryptedTime;
    
    Rigidbody rb;
   
   /// <summary>
   /// Set by the message handlers and cleared by FixedUpdate after the latency extrapolation, so
   /// each snapshot is pushed forward by its delay only once.
   /// </summary>
   public bool freshPos;

    private NetworkIdentity nID;

    private bool isAI;

    [SerializeField]private float velocitySeekGain;
    [SerializeField]private float angVelocitySeekGain;
    
    private Vector3 bonusAngularVelocity;

    /// <summary>
    /// Position error from the last step and a count of hard teleports, both serialized so they
    /// show in the inspector.
    /// </summary>
    [SerializeField]Vector3 positionError;
    [SerializeField]int snaps;

    /// <summary>
    /// Per-axis limit in degrees on the rotational error fed to the torque term.
    /// </summary>
    [SerializeField] float maxAngle;
    /// <summary>
    /// Helper transform: the target rotation is written into it and read back as local Euler angles
    /// relative to its parent.
    /// </summary>
    [SerializeField] Transform idealRot;
    /// <summary>
    /// Errors from the previous step, used for the derivative terms.
    /// </summary>
    Vector3 lastAngleE;
    Vector3 lastE;

    /// <summary>
    /// Scales the 0.05 s base send interval. At 2, a send happens once timeStep exceeds 0.1 s,
    /// which is after about five or six steps of 0.02 s.
    /// </summary>
    float sendRateScale = 2;
    
    private float[] timeTable;

    /// <summary>
    /// Proportional and derivative gains, applied as velocity changes so they do not depend on
    /// mass: kp/kd for position and kpr/kdr for rotation.
    /// </summary>
    public float kp = 0.1f;
    public float kd = 0.1f;
    public float kpr = 0.1f;
    public float kdr = 0.5f;
    // Use this for initialization
    void Awake ()
    {
        
        // Seeding the targets with the spawn pose keeps a remote copy from pulling toward the
        // world origin before its first snapshot arrives.
        rb = gameObject.GetComponent<Rigidbody>();
        nID = GetComponent<NetworkIdentity>();
        netPosition = transform.position;
        netRotation = transform.rotation;
    }

    void Start ()
    {
        // isAI is set only where the server is active, so clients keep it false. The ship needs a
        // shipManager component here.
        if (NetworkServer.active)
        {
            if (GetComponent<shipManager>().isAI)
            {
                isAI = true;
            }



        }
        BuildTimeTable();
    }

    /// <summary>
    /// Allocates one slot per server connection. The explicit check returns on clients, leaving
    /// timeTable null there.
    /// </summary>
    [ServerCallback]
    public void BuildTimeTable()
    {
        if (!NetworkServer.active)
        {
            return;
        }

        timeTable = new float[NetworkServer.connections.Count];
    }
    
    private void FixedUpdate()
    {
        if (!NetworkManager.singleton.isNetworkActive)
        {
            return;
        }

        // Driving side: this instance holds authority, or the server drives the ship because it is
        // AI or no client owns it.
        if (hasAuthority || (isServer && (isAI || nID.clientAuthorityOwner == null)))
        {
            
            timeStep += Time.fixedDeltaTime;
            netPosition = transform.position;
            netRotation = transform.rotation;
            

            // Client path: sends the raw network timestamp so the server can compute the
            // client-to-server delay.
            if (!isServer)
            {
                if (timeStep > 0.05f * sendRateScale)
                {
                    shipPositionMsgClient2Serv position2aServ = new shipPositionMsgClient2Serv();
                    position2aServ.ship = gameObject;
                    position2aServ.position = transform.position;
                    position2aServ.velocity = rb.velocity;
                    position2aServ.rotation = transform.rotation;
                    position2aServ.rotVelocity = rb.angularVelocity;
                    position2aServ.timeOut = NetworkTransport.GetNetworkTimestamp();
                    NetworkManager.singleton.client.Send(102, position2aServ);
                    timeStep = 0;
                }
            }


            else if (timeStep > 0.05f * sendRateScale)
            {
                shipPositionMsgServ2Client position2aClient = new shipPositionMsgServ2Client();
                // The server-driven ship goes to every connection with delayIn 0.
                position2aClient = BuildPacketOnServerOwnedShip();
                NetworkServer.SendToAll(101, position2aClient);
                timeStep = 0;
            }
        }
        else
        {
            if (freshPos)
            {
                // On the server, delayIn stays 0 because the client-to-server delay already sits
                // in timeStamp. On a client it adds the server-to-client leg. Example: timeStamp
                // 40 ms plus delayIn 60 ms with velocity (10,0,0) m/s advances the target 10 × 100
                // / 1000 = 1 m.
                int delayIn = 0;
                if (!isServer)
                {
                    
                    byte error;
                    delayIn = NetworkTransport.GetRemoteDelayTimeMS(NetworkManager.singleton.client.connection.hostId, NetworkManager.singleton.client.connection.connectionId, unDecryptedTime, out error);
                }
                netPosition = netPosition + (netVelocity * (delayIn + timeStamp) / 1000);
                // Converts rad/s to degrees per elapsed second and applies the result on the
                // right, which rotates about the target's local axes. For example, (0,1,0) rad/s
                // over 100 ms gives about 5.7° of yaw.
                netRotation = netRotation * Quaternion.Euler((Mathf.Rad2Deg * 1 * netRotVelocity * (timeStamp + delayIn)/1000));
                freshPos = false;
            }
                // Runs every step, fresh or not. Each call advances the targets by one step of
                // velocity, so they dead-reckon between packets.
                seekNetPos();
            seekNetRot();
        }
        
    }

    /// <summary>
    /// Teleports the body and copies the velocities when it is more than 10 m from the target.
    /// Beyond 10° of rotation error it turns at most 0.5° and copies the angular velocity.
    /// </summary>
    void checkForBigSnap()
    {
        if ((netPosition - transform.position).magnitude > 10)
        {
            rb.velocity = netVelocity;
            rb.MovePosition(netPosition);

            rb.angularVelocity = netRotVelocity;
            rb.MoveRotation(netRotation);
            
        }

        if (Quaternion.Angle(transform.rotation,netRotation) >10)
        {
            rb.MoveRotation(Quaternion.RotateTowards(transform.rotation, netRotation, 0.5f));
            rb.angularVelocity = netRotVelocity;
        }
    }

    void seekNetPos()
    {
        netPosition += netVelocity * Time.fixedDeltaTime;
        positionError = netPosition - transform.position;
        // A squared distance above 4 means more than 2 m. The body is placed on the target and the
        // error is zeroed, so the proportional term adds nothing this step.
        if (positionError.sqrMagnitude > 4)
        {
            snaps++;
            transform.position = netPosition;
            transform.rotation = netRotation;
            positionError = Vector3.zero;
            rb.velocity = netVelocity;
            rb.angularVelocity = netRotVelocity;
        }

        // Adds kp·e + kd·(e − lastE) as a velocity change. Example with both gains at 0.1: an
        // error of 1 m along x with lastE zero adds 0.1 + 0.1 = 0.2 m/s.
        rb.AddForce(positionError * kp - kd * (lastE - positionError), ForceMode.VelocityChange);
        lastE = positionError;
    }

    void seekNetRot()
    {
        netRotation *= Quaternion.Euler(netRotVelocity * Time.fixedDeltaTime * Mathf.Rad2Deg);
        idealRot.rotation = netRotation;
        // localEulerAngles range over 0–360, so values above 180 are folded to negatives; for
        // example, 350 becomes −10, a small error rather than a large one.
        Vector3 localWanted = idealRot.localEulerAngles;
        //get rotational error!
        if (localWanted.x > 180)
        {
            localWanted.x -= 360;
        }
        if (localWanted.y > 180)
        {
            localWanted.y -= 360;
        }
        if (localWanted.z > 180)
        {
            localWanted.z -= 360;
        }

        // Clamping keeps a large rotational error from producing a large spin-up in one step.
        localWanted.x = Mathf.Clamp(localWanted.x, -maxAngle, maxAngle);
        localWanted.y = Mathf.Clamp(localWanted.y, -maxAngle, maxAngle);
        localWanted.z = Mathf.Clamp(localWanted.z, -maxAngle, maxAngle);
        
       

        bonusAngularVelocity = localWanted * kpr * Mathf.Deg2Rad;

        // Applied about the body's local axes. The derivative term has the same form as the
        // position one.
        rb.AddRelativeTorque(bonusAngularVelocity - kdr * (lastAngleE - localWanted), ForceMode.VelocityChange);

        lastAngleE = localWanted;
    }

    /// <summary>
    /// Adds one fixed step to every slot; BuildTimeTable must have run on the server first.
    /// </summary>
    public void IncrementTimeTable()
    {
        for (int i = 0; i < timeTable.Length; i++)
        {
            timeTable[i] += Time.fixedDeltaTime;
        }
    }
    

    /// <summary>
    /// Snapshot of the live rigidbody. When inAndOut is false, delayIn is set to 0; the server's
    /// rebroadcast passes true and fills delayIn itself.
    /// </summary>
    shipPositionMsgServ2Client BuildPacketOnServerOwnedShip(bool inAndOut = false)
    {
        shipPositionMsgServ2Client rec = new shipPositionMsgServ2Client();
        rec.ship = gameObject;
        rec.position = transform.position;
        rec.velocity = rb.velocity;
        rec.rotation = transform.rotation;
        rec.rotVelocity = rb.angularVelocity;
        if (!inAndOut)
        {
            rec.delayIn = 0;
        }
        rec.timeOut = NetworkTransport.GetNetworkTimestamp();
        return rec;
    }
    /// <summary>
    /// The ship reference resolves through its network identity. Packets for a ship with no local
    /// instance arrive as null and are dropped.
    /// </summary>
    public static void OnShipPositionMsgServ2Client(NetworkMessage netMsg)
    {
        shipPositionMsgServ2Client pos = netMsg.ReadMessage<shipPositionMsgServ2Client>();
        if (pos.ship == null)
        {
            print("null ship");
            return;
        }
        syncPos sp = pos.ship.GetComponent<syncPos>();
        sp.netRotation = pos.rotation;
        sp.netRotVelocity = pos.rotVelocity;
        sp.netPosition = pos.position;
        sp.netVelocity = pos.velocity;
        sp.timeStamp = pos.delayIn;
        sp.unDecryptedTime = pos.timeOut;
        sp.freshPos = true;
    }

    public static void OnShipPositionMsgClient2Serv(NetworkMessage netMsg)
    {

        shipPositionMsgClient2Serv pos = netMsg.ReadMessage<shipPositionMsgClient2Serv>();
        // Drops snapshots from any connection that is not the ship's client authority owner.
        if (!IsOwnedBy(pos.ship, netMsg.conn))
        {
            return;
        }
        byte error;
        int delayIn = NetworkTransport.GetRemoteDelayTimeMS(NetworkServer.serverHostId, netMsg.conn.connectionId, pos.timeOut, out error);
        syncPos sp = pos.ship.GetComponent<syncPos>();
        sp.netRotation = pos.rotation;
        sp.netRotVelocity = pos.rotVelocity;
        sp.netPosition = pos.position;
        sp.netVelocity = pos.velocity;
        sp.timeStamp = delayIn;
        // The sender's own copy holds authority, so it takes the driving branch and does not seek
        // toward the echoed values.
        sp.freshPos = true;
        // Overwrites the pose with the owner's reported values and measured delay. Only the fresh
        // timeout is taken from the server, so clients can measure the server-to-client leg.
        shipPositionMsgServ2Client nextMsgs = sp.BuildPacketOnServerOwnedShip(true);
        nextMsgs.timeOut = NetworkTransport.GetNetworkTimestamp();
        nextMsgs.ship = pos.ship;
        nextMsgs.rotation = pos.rotation;
        nextMsgs.rotVelocity = pos.rotVelocity;
        nextMsgs.position = pos.position;
        nextMsgs.velocity = pos.velocity;
        nextMsgs.delayIn = delayIn;
        NetworkServer.SendToAll(101, nextMsgs);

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

    private void UNetVersion() { }
    /// <summary>
    /// Nothing is synced through the behaviour's own state serialization; all data travels in the
    /// custom messages.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool forceAll) { return false; }
    public override void OnDeserialize(NetworkReader reader, bool initialState) { }

   /// <summary>
   /// Serialize and Deserialize must write and read the fields in the same order. timeOut travels
   /// as a packed unsigned int and is cast back on read.
   /// </summary>
   public class shipPositionMsgClient2Serv : MessageBase
   {
       public GameObject ship;
       public Vector3 position, velocity;
       public Quaternion rotation;
       public Vector3 rotVelocity;
       public int timeOut;

        public shipPositionMsgClient2Serv()
        {
        }
       public override void Serialize(NetworkWriter writer)
       {
           writer.Write(ship);
           writer.Write(position);
           writer.Write(velocity);
           writer.Write(rotation);
           writer.Write(rotVelocity);
           writer.WritePackedUInt32((uint)timeOut);
       }

       public override void Deserialize(NetworkReader reader)
       {
           ship = reader.ReadGameObject();
           position = reader.ReadVector3();
           velocity = reader.ReadVector3();
           rotation = reader.ReadQuaternion();
           rotVelocity = reader.ReadVector3();
           timeOut = (int)reader.ReadPackedUInt32();
       }
   }

   /// <summary>
   /// Same layout as the client message, with delayIn written before timeOut.
   /// </summary>
   public class shipPositionMsgServ2Client : MessageBase
    {
        public GameObject ship;
        public Vector3 position, velocity;
        public Quaternion rotation;
        public Vector3 rotVelocity;
        public int delayIn;
        public int timeOut;

        public shipPositionMsgServ2Client()
        {
        }
        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(ship);
            writer.Write(position);
            writer.Write(velocity);
            writer.Write(rotation);
            writer.Write(rotVelocity);
            writer.WritePackedUInt32((uint)delayIn);
            writer.WritePackedUInt32((uint)timeOut);
        }

        public override void Deserialize(NetworkReader reader)
        {
            ship = reader.ReadGameObject();
            position = reader.ReadVector3();
            velocity = reader.ReadVector3();
            rotation = reader.ReadQuaternion();
            rotVelocity = reader.ReadVector3();
            delayIn = (int)reader.ReadPackedUInt32();
            timeOut = (int)reader.ReadPackedUInt32();
        }
    }
}
