using UnityEngine.Networking;
using UnityEngine;


public class Harpoon : projectile
{
    /*
    Harpoons function by flying out and seaching any object using forwardcasts
    When this forwardcast hits an object, the projectile gets recognized as "pooned" and
    encasts towards the attached rigidbody to add drawForces to both parties.
    These forces allow the player to affect both the speed and turning of objects with harpoons.
    */
    public float snapLength; //The max distance the harpoon is allowed to reach before breaking.
    public float drawForce; //Power of a single harpoon.
    public float minDraw;

    public bool pooned;
    private Rigidbody senderRb;
    private Rigidbody targetRb;
    private GameObject target = null;

    public Transform choke;
    public Transform anchor;
    public LineRenderer cord;
    Vector3[] cordPos;
    public AnimationCurve cordSag;
    private float dcTimer = 0;
    private bool lastActive = false;
    private bool waitingForDouble = false;

    public float reelTime;
    private float reelTimer = 0;
    [SerializeField]
    private Transform LadderBox;

    public override void FixedUpdate()
    {
        if (!pooned)
        {
            //first we need to apply physics to our harpoon
            moveForce += Time.fixedDeltaTime * drop * Vector3.down;

            transform.forward = moveForce;

            //Then we check if the harpoon has gone more than the snap distance from the interactor.
            if(c != null)
            {
                if (Vector3.Distance(c.transform.position, transform.position) > snapLength)
                {
                    TryToDestroy();
                }


                //After we need to tie the harpoon down to the cord.
                cordPos = new Vector3[9];
                for(int i = 0; i < 9; i++)
                {
                    // Nine points split the cord into eight segments, so i / 8 runs from 0 at the
                    // ship to 1 at the anchor.
                    Vector3 point = Vector3.Lerp(c.transform.position, anchor.position, i / 8f); //place the point somewhere down the length of the cord
                    point.y += cordSag.Evaluate(i / 8f); //vertical offset to give our cord a sag
                    cordPos[i] = point;
                }
                //set our cord positions to the actual array we just created.
                cord.SetPositions(cordPos);
            }
            // cast forward from the transform
            Physics.Raycast(new Ray(transform.position, transform.forward), out predict, moveForce.magnitude * Time.fixedDeltaTime  * 1.1f, 655617);

            // The cast reaches 10% past one step of travel, so a hit is found before the harpoon
            // passes through a surface.
            if(predict.collider != null)
            {
                target = predict.collider.gameObject;
                pointOfImpact = predict.point;
                Poon();
            }
            //if we still havent speared something, perform a normal projectile move.
            if (!pooned)
            {
                // Skipped on a hit so the harpoon stays where Affix placed it instead of moving
                // on.
                transform.Translate(moveForce * Time.fixedDeltaTime, Space.World);
            }
        }
        else
        {
            if(reelTimer < reelTime)
            {
                reelTimer += Time.fixedDeltaTime;
                // Clamped so the reel fraction never goes above 1 and the force stops growing once
                // reelTime has passed.
                if (reelTimer > reelTime)
                {
                    reelTimer = reelTime;
                }
            }
            //then we check if the harpoon has gone more than the snap distance from the interactor.
            if (c != null)
            {
                if (Vector3.Distance(c.transform.position, transform.position) > snapLength)
                {
                    TryToDestroy();
                }
                // The ladder box spans the cord: centred between both ends, long as the gap and
                // 0.1 wide on the other axes.
                LadderBox.position = (c.transform.position + anchor.transform.position) / 2f;
                LadderBox.localScale = Vector3.up * Vector3.Distance(c.transform.position, anchor.transform.position) + Vector3.right / 10f + Vector3.forward / 10f;
                LadderBox.up = c.transform.position - anchor.transform.position;

                //After we need to tie the harpoon down to the cord.
                
                cordPos = new Vector3[9];
                for (int i = 0; i < 9; i++)
                {
                    Vector3 point = Vector3.Lerp(c.transform.position, anchor.transform.position, i / 8f); //place the point somewhere down the length of the cord
                    // The sag fades to a straight cord as reelTimer reaches reelTime, so the cord
                    // looks taut once fully reeled.
                    point.y += Mathf.Lerp(cordSag.Evaluate(i / 8f), 0, reelTimer/reelTime); //vertical offset to give our cord a sag
                    cordPos[i] = point;
                }
                //set our cord positions to the actual array we just created.
                cord.SetPositions(cordPos);
            }
            else
            {
                TryToDestroy();
            }
            //then, we draw the boat from the initiators position towards the harpoon

            //if the active and and there is a valid anchor and cord use the vector between the anchor and the body of the interactor to move the object.
            if (target != null && target.activeSelf & anchor != null & c != null)
            {
                Vector3 force = (anchor.position - c.transform.position);
                // The pull grows with distance from the ship to the anchor and always has at least
                // minDraw along that line; it ramps from zero to full over reelTime and is scaled
                // by ship efficiency. Example: a 10 unit gap with minDraw 2 gives a 12 unit vector
                // before the other factors.
                force = (force + minDraw * force.normalized) * drawForce * reelTimer/reelTime * c.shipMan.efficiency;
                
                // Equal and opposite forces pull the sender toward the anchor and the target
                // toward the sender; a target without a Rigidbody, such as terrain, only pulls the
                // sender.
                senderRb.AddForceAtPosition(force, c.transform.position);
                if (targetRb != null)
                {
                    targetRb.AddForceAtPosition(-force, anchor.position);
                }
            }
            else
            {
                TryToDestroy();
            }
        }

        //Only do the following if the harpoon is owned by the local player
        if (sender == playercontrol.localPC && c != null)
        {
            //detect a controller double tap
            if (c.sp.active != lastActive)
            {
                lastActive = c.sp.active;
                //record a button press
                if (!waitingForDouble)
                {
                    // The first tap starts the window; a second state change within 0.25 seconds
                    // releases the harpoon.
                    dcTimer = Time.fixedDeltaTime;
                    waitingForDouble = true;
                }
                //if the button was already pressed and we havent waited long enough to discount the first tap then we need to delete the harpoon;
                else if (waitingForDouble)
                {
                    TryToDestroy();
                }
            }

            if (waitingForDouble)
            {
                dcTimer += Time.fixedDeltaTime;
                if (dcTimer >= 0.25f)
                {
                    waitingForDouble = false;
                }
            }
        }
    }
    public void Poon()
    {
        LadderBox.gameObject.SetActive(true);
        // Only the owner or a server-fired shot resolves hits, so each hit is handled and sent
        // once.
        if(sender == playercontrol.localPC || serverShot)
        {
            //check if this is a shipPart
            if (target.GetComponent<shipPart>() != null)
            {
                Affix();
                PropagoateAttachment();
            }
            //check if this is a subPart
            else if (target.GetComponent<subPart>())
            {
                // Sub parts attach to their root part so forces act on the part that owns the
                // body.
                target = target.GetComponent<subPart>().rootPart;
                Affix();
                PropagoateAttachment();
            }
            else if (target.transform.root.GetComponent<playerHP>() != null)
            {
                target = target.transform.root.gameObject;
                if (serverShot)
                {
                    // Damage is applied locally at once as well as being sent, so the hit shows
                    // without waiting for the network.
                    commands.cmds.RpcServerDamagePlayer(damage, target);
                    target.GetComponent<playerHP>().hp -= damage;
                }
                else if (target.GetComponent<playerHP>().hp > 0)
                {
                    playercontrol.localPC.GetComponent<playerHP>().CmdSendDamage(damage, target);
                    target.GetComponent<playerHP>().hp -= damage;
                }
                // A harpoon that hits a player does damage and is removed rather than latching on.
                TryToDestroy();
            }
            else if (target.transform.root.CompareTag("terrain"))
            {
                target = target.transform.root.gameObject;
                Affix();
                PropagoateAttachment();
            }
            //if it isnt a shippart or a player
            else
            {
                TryToDestroy();
            }           
        }
    }
    public override void ExtraFire()
    {
        cordPos = new Vector3[9];
        for (int i = 0; i < 9; i++)
        {
            Vector3 point = Vector3.Lerp(c.transform.position, anchor.transform.position, i / 8f);
            point.y += Mathf.Lerp(cordSag.Evaluate(i / 8f), 0, reelTimer / reelTime);
            cordPos[i] = point;
        }
    }
    /// <summary>
    /// Resets state so a reused harpoon starts unattached with its ladder hidden.
    /// </summary>
    void OnEnable()
    {
        pooned = false;
        reelTimer = 0;
        LadderBox.gameObject.SetActive(false);
        if(c != null)
        {
            c.lastShot = gameObject;
        }
    }
    private void OnDisable()
    {
        if (c != null)
        {
            c.lastShot = null;
        }
    }
    /// <summary>
    /// Only the owning client asks for removal; other copies wait for the command to run.
    /// </summary>
    public void TryToDestroy()
    {
        if(sender == playercontrol.localPC && c != null)
        {
            pooned = false;
            if (playercontrol.localPC != null)
            {
                playercontrol.localPC.GetComponent<commands>().CmdDestroyPoon(c.gameObject);
            }
        }
    }

    /// <summary>
    /// Attaches at a point given in the target's local space, as sent by PropagoateAttachment, so
    /// every copy latches at the same spot.
    /// </summary>
    public void ForceAttach(Transform t, Vector3 pos)
    {
        pointOfImpact = t.TransformPoint(pos);
        target = t.gameObject;
        Affix();
    }


    private void PropagoateAttachment()
    {
        // The impact point goes out in the target's local space so it stays right even if the
        // target has moved.
        (serverShot ? commands.cmds : sender.GetComponent<commands>()).CmdAttachHarpoon(c.gameObject, target, target.transform.InverseTransformPoint(pointOfImpact));
    }
    private void Affix()
    {
        pooned = true;
        LadderBox.gameObject.SetActive(true);
        // Moves the harpoon so its choke sits on the impact point, not its pivot.
        this.transform.position = pointOfImpact + this.transform.position - choke.position;
        // Parented to the target root so it rides along with the moving ship or terrain.
        this.transform.parent = target.transform.root;
        targetRb = target.transform.root.GetComponent<Rigidbody>();
        senderRb = c.transform.root.GetComponent<Rigidbody>();
    }

}
