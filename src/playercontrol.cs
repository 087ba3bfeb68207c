/*
 * Each physics step carries the local player along with the platform anchored on the previous
 * step, then applies walking and mouse yaw, then takes a fresh anchor on the current platform, so
 * only platform motion is ever transferred. Update only toggles the menu HUD with the tab button.
 * SetUpLocal runs once for the owning client and publishes the static localPC that other scripts
 * compare against. The ClientRpc methods are sent from the server, and each returns early on the
 * server because it has already applied that change itself.
 */
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The battle player: walks, climbs and jumps with its CharacterController, turns with the mouse,
/// and rides the platform it stands on (activePlatform). Also carries the ship-build RPCs that
/// replay AirshipGenerator's server steps on the clients.
/// </summary>
public class playercontrol : NetworkBehaviour
{
    /// <summary>
    /// Set in SetUpLocal and cleared in OnDestroy only while it still points at this object, so a
    /// destroyed remote player never clears the local one.
    /// </summary>
    public static GameObject localPC;

    public GameObject cam;
    public GameObject skeleton;
    public GameObject TPSkele;
    public Renderer rend;
    public toolBase activeTool;
    public playerHP hpModule;

    public GameObject homeShip;
    public GameObject originalHomeShip;

    public float walkSpeed = 5f;
    public float climbSpeed = 3f;
    public float jumpSpeed = 5f;
    public float speedMod = 1f;
    /// <summary>
    /// Multiplies walking speed only; climbing uses climbSpeed and speedMod without it.
    /// </summary>
    public float damageSlow = 1f;
    /// <summary>
    /// Read from PlayerPrefs in Start and multiplied with the Mouse X axis and the fixed time step.
    /// </summary>
    public float sensitvity;
    public float camHeight;

    public bool spectating;
    public bool lookOverride;
    public bool movementOverride;
    public bool ladderMode;
    public GameObject lastLadder;

    // Platform riding: the platform's motion of the anchored point is added to the player each step.
    public Transform activePlatform;
    /// <summary>
    /// Set when something else moves the player onto a platform; the next FixedUpdate then skips
    /// the carry step, because the stored anchor was taken before that move. Cleared at the end of
    /// every FixedUpdate.
    /// </summary>
    public bool newPlat;
    public Vector3 activeGlobalPlatformPoint;
    public Vector3 activeLocalPlatformPoint;
    public Quaternion activeGlobalPlatformRotation;
    public Quaternion activeLocalPlatformRotation;

    CharacterController cc;
    float vSpeed;
    /// <summary>
    /// Carrying only happens when this equals activePlatform, so an anchor taken on another
    /// platform is never applied to the current one.
    /// </summary>
    Transform anchoredPlatform; // the platform the anchor below was taken on

    void Awake()
    {
        cc = GetComponent<CharacterController>();
        hpModule = GetComponent<playerHP>();
        if (cam != null)
        {
            camHeight = cam.transform.localPosition.y;
        }
    }

    void Start()
    {
        sensitvity = PlayerPrefs.GetFloat("sensitvity");
        // The local player is set up once, by OnStartLocalPlayer.
        if (!isLocalPlayer && cam != null)
        {
            // Only the local player looks through its camera and drives its arms.
            cam.SetActive(false);
        }
    }

    public override void OnStartLocalPlayer()
    {
        SetUpLocal();
    }

    void SetUpLocal()
    {
        localPC = gameObject;
        gameObject.name = "localPC";
        if (cam != null)
        {
            cam.SetActive(true);
        }
        // The platform finder runs for the local player only (it may have started before this was known).
        GetComponent<ActivePlatformFinder>().enabled = true;
        UI_HUDManager.HUDCanvas.hitpointsUI.GetComponent<UI_playerHP>().init();
        UI_HUDManager.HUDCanvas.scrapUI.GetComponent<UI_playerScrap>().init();
    }

    void OnDestroy()
    {
        if (localPC == gameObject)
        {
            localPC = null;
        }
    }

    void Update()
    {
        if (isLocalPlayer && Input.GetButtonDown("tab"))
        {
            // The menus bit of the HUD flags decides the direction; menusOn also frees and shows
            // the cursor, while menusOff does not change the cursor.
            if ((UI_HUDManager.HUDCanvas.huds & UI_HUDManager.hudState.menus) > 0)
            {
                menusOff();
            }
            else
            {
                menusOn();
            }
        }
    }

    void FixedUpdate()
    {
        // A player parented to a turret already moves with the ship.
        // A platform switched without newPlat (the finder's terrain fallback) is re-anchored first.
        if (activePlatform != null && !newPlat && activePlatform == anchoredPlatform && transform.parent == null)
        {
            // If the anchored local point is (0,0,2) and the platform slid by (1,0,0) since the
            // last step, TransformPoint now returns a point (1,0,0) past the stored global one,
            // and the player moves by exactly that; a platform turn likewise swings the point
            // around its pivot.
            transform.position += activePlatform.TransformPoint(activeLocalPlatformPoint) - activeGlobalPlatformPoint;
            // Only the platform's turn about the player's up axis is taken over.
            Quaternion turn = activePlatform.rotation * activeLocalPlatformRotation * Quaternion.Inverse(activeGlobalPlatformRotation);
            // Rotating turn*up back onto up strips the platform's pitch and roll, so a rocking
            // ship never tilts the player.
            turn = Quaternion.FromToRotation(turn * transform.up, transform.up) * turn;
            transform.rotation = turn * transform.rotation;
        }

        if (isLocalPlayer && !movementOverride && !spectating)
        {
            Walk();
        }
        if (isLocalPlayer && !lookOverride && !spectating && Cursor.lockState == CursorLockMode.Locked)
        {
            // Only yaw is applied here, and only while the cursor is locked, so an open menu stops
            // the view from turning.
            transform.Rotate(0f, Input.GetAxis("Mouse X") * sensitvity * Time.fixedDeltaTime, 0f);
        }

        if (activePlatform != null)
        {
            // The anchor is taken after walking, so the player's own movement this step is not
            // counted as platform motion on the next one.
            activeGlobalPlatformPoint = transform.position;
            activeLocalPlatformPoint = activePlatform.InverseTransformPoint(transform.position);
            activeGlobalPlatformRotation = transform.rotation;
            activeLocalPlatformRotation = Quaternion.Inverse(activePlatform.rotation) * transform.rotation;
        }
        anchoredPlatform = activePlatform;
        newPlat = false;
    }

    void Walk()
    {
        Vector3 input = new Vector3(Input.GetAxis("Horizontal"), 0f, Input.GetAxis("Vertical"));
        if (input.sqrMagnitude > 1f)
        {
            // Keeps diagonals from being faster: input (1,0,1) has length about 1.41 and is scaled
            // down to length 1.
            input.Normalize();
        }
        // With the defaults 5 × 1 × 1 this is 5 units per second.
        float speed = walkSpeed * speedMod * damageSlow;
        Vector3 move;
        if (ladderMode)
        {
            // On a ladder forward/back climbs, and jump lets go.
            move = transform.right * input.x * speed + Vector3.up * input.z * climbSpeed * speedMod;
            vSpeed = 0f;
            if (Input.GetButton("Jump"))
            {
                ladderMode = false;
                vSpeed = jumpSpeed * speedMod;
            }
        }
        else
        {
            move = transform.TransformDirection(input) * speed;
            if (cc.isGrounded)
            {
                // A small downward speed keeps the controller touching the ground, which
                // isGrounded reports from the last Move, so the player stays grounded on flat
                // floors.
                vSpeed = Input.GetButton("Jump") ? jumpSpeed * speedMod : -1f;
            }
            else
            {
                // Fall speed builds up only while airborne; ladders and landing reset it.
                vSpeed += Physics.gravity.y * Time.fixedDeltaTime;
            }
        }
        cc.Move((move + Vector3.up * vSpeed) * Time.fixedDeltaTime);
    }

    public void lockControls()
    {
        movementOverride = true;
        lookOverride = true;
    }

    public void releaseControls()
    {
        movementOverride = false;
        lookOverride = false;
    }

    public void releaseForDM()
    {
        releaseControls();
        UI_HUDManager.HUDCanvas.huds = UI_HUDManager.hudState.hud;
    }

    public void menusOn()
    {
        UI_HUDManager.HUDCanvas.huds = UI_HUDManager.hudState.menus;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    public void menusOff()
    {
        UI_HUDManager.HUDCanvas.huds = UI_HUDManager.hudState.hud;
    }

    [ClientRpc]
    public void RpcMoveToNewShip(GameObject player, GameObject ship)
    {
        // Every machine records the home ship, but only the server and the moved player's own
        // client set its position.
        playercontrol pc = player.GetComponent<playercontrol>();
        pc.homeShip = ship;
        pc.originalHomeShip = ship;
        if (!isServer && player != localPC)
        {
            return;
        }
        GameObject helm = ship.GetComponent<shipProps>().controlStation;
        // The spot is 0.9 up and 0.9 along the helm's local z; without a helm the player goes 2
        // units above the ship's origin.
        player.transform.position = helm != null ? helm.transform.TransformPoint(new Vector3(0, 0.9f, 0.9f)) : ship.transform.position + Vector3.up * 2f;
        player.GetComponent<playerHP>().resetFallTimer();
        pc.activePlatform = ship.transform;
        pc.newPlat = true;
    }

    [Command]
    public void CmdGiveOwnership(GameObject ship)
    {
        NetworkIdentity id = ship.GetComponent<NetworkIdentity>();
        // Nothing is done when the ship does not accept client authority, the caller has no
        // connection, or it already owns the ship; otherwise any current owner is removed first,
        // since one client holds authority at a time.
        if (!id.localPlayerAuthority || connectionToClient == null || id.clientAuthorityOwner == connectionToClient)
        {
            return;
        }
        if (id.clientAuthorityOwner != null)
        {
            id.RemoveClientAuthority(id.clientAuthorityOwner);
        }
        id.AssignClientAuthority(connectionToClient);
    }

    // Ship building (AirshipGenerator.FileToShip / GenerateShipFromPrefab): each replays its server step.
    [ClientRpc]
    public void RpcSyncTransform(GameObject ship, Quaternion rot, Vector3 pos)
    {
        // A host is server and client at once, so this check keeps it from applying its own step
        // twice; the other ship-build RPCs below use the same guard.
        if (isServer) return;
        ship.transform.rotation = rot;
        ship.transform.position = pos;
    }

    [ClientRpc]
    public void RpcSyncRB(GameObject ship, float mass, Vector3 com, Vector3 moi, int partCount)
    {
        if (isServer) return;
        Rigidbody rb = ship.GetComponent<Rigidbody>();
        rb.mass = mass;
        rb.centerOfMass = com;
        rb.inertiaTensor = moi;
        ship.GetComponent<shipProps>().parts = new shipPart[partCount];
        ship.tag = "newNode";
        // The ship stays kinematic and tagged newNode while parts are attached; RpcResetKinematic
        // later restores physics and the Default tag.
        rb.isKinematic = true;
    }

    [ClientRpc]
    public void RpcSyncParent(GameObject child, GameObject parent)
    {
        if (isServer) return;
        child.transform.parent = parent.transform;
    }

    [ClientRpc]
    public void RpcSyncSubTransform(GameObject part, Quaternion localRot, Vector3 localPos)
    {
        if (isServer) return;
        part.transform.localRotation = localRot;
        part.transform.localPosition = localPos;
    }

    [ClientRpc]
    public void RpcSyncProps(GameObject part, int[] neighbors, int partNum, int groupNum)
    {
        if (isServer) return;
        AirshipGenerator.registerPart(part, neighbors, partNum, groupNum);
    }

    [ClientRpc]
    public void RpcResetKinematic(GameObject ship)
    {
        if (isServer) return;
        ship.GetComponent<Rigidbody>().isKinematic = false;
        ship.tag = "Default";
    }

    [ClientRpc]
    public void RpcSetShipTeam(GameObject ship, int team)
    {
        if (isServer) return;
        ship.GetComponent<shipManager>().team = team;
    }
}
