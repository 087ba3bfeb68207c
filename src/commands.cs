/*
 * Carries a battle player's actions between machines: a client calls a Command, the server changes
 * the shared state, then calls a ClientRpc so every other client makes the same change. On the
 * server side a Command skips the local work when isLocalPlayer is true, and most Rpcs return on
 * isServer, so each change is applied once per machine. The static cmds gives server-side code one
 * instance to call through; the start and destroy callbacks keep it pointing at a live object.
 * Damage goes through Hurt, then Kill, then Score, and each step sends its own Rpc. The
 * ship-building Rpcs depend on order: RpcSyncPartFromSave reads the layout that
 * RpcSyncShipTransform stored on the ship.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The battle player's network calls: Commands the local player sends to the server and the
/// ClientRpcs the server answers with. A Command whose work the sender already did on its own
/// machine (isLocalPlayer on the server) skips it there; an Rpc skips the server, which already did it.
/// </summary>
public class commands : NetworkBehaviour
{
    /// <summary>
    /// The local player's commands on a client; on a server any player's (server-side calls go through it).
    /// </summary>
    public static commands cmds;

    /// <summary>
    /// Passed unchanged to AddScoreboardEntry by Score; it stays -1 until something assigns it.
    /// </summary>
    public int scoreboardPosition = -1;
    /// <summary>
    /// Droppable prefabs (boarding charges) by BoardingCharge.dropID.
    /// </summary>
    public GameObject[] dropables;

    public override void OnStartServer()
    {
        // The first instance started on the server takes cmds. On a host, OnStartLocalPlayer runs
        // after this, so the host's own player replaces it.
        if (cmds == null)
        {
            cmds = this;
        }
    }

    public override void OnStartLocalPlayer()
    {
        cmds = this;
    }

    void OnDestroy()
    {
        if (cmds == this)
        {
            // Hands the static to any other active commands object, or to null when none is left,
            // so later calls don't reach a destroyed instance.
            cmds = FindObjectsOfType<commands>().FirstOrDefault(c => c != this);
        }
    }

    /// <summary>
    /// Message 110 (registered on the server and on clients): a player's platform-relative state.
    /// The server relays its owner's state to the other clients; every machine but the owner's shows it.
    /// </summary>
    public static void OnReceivePlayerPosFromServer(NetworkMessage netMsg)
    {
        BattlePlayerSync.PlayerStateMsg msg = netMsg.ReadMessage<BattlePlayerSync.PlayerStateMsg>();
        if (msg.player == null)
        {
            return;
        }
        // Only a message whose player object belongs to the sending connection is relayed.
        // Messages that a client receives from the server have NetworkServer.active false there
        // and are shown without being forwarded again.
        if (NetworkServer.active && msg.player.GetComponent<NetworkIdentity>().connectionToClient == netMsg.conn)
        {
            // Stamped with the server's send time before relaying, so receivers carry both the
            // client's and the server's time.
            msg.state.timeFromServer = NetworkTransport.GetNetworkTimestamp();
            foreach (NetworkConnection conn in NetworkServer.connections)
            {
                // Skips empty connection slots and the sender, who already has its own state.
                if (conn != null && conn != netMsg.conn)
                {
                    NetworkServer.SendToClient(conn.connectionId, 110, msg);
                }
            }
        }
        // The owner's machine never overwrites its own player; every other machine, host included,
        // applies the relayed state.
        if (msg.player != playercontrol.localPC)
        {
            msg.player.GetComponent<syncPlayerPos>().ApplyState(msg.state);
        }
    }

    // ---------- tool cabinets, scrap boxes, doors, ladders ----------
    [Command]
    public void CmdIncrementToolCount(GameObject cabinet)
    {
        toolCabinent tc = cabinet.GetComponent<toolCabinent>();
        // removeHammer takes the new count rather than a delta: toolCount 3 becomes 4.
        tc.removeHammer(tc.toolCount + 1);
    }

    [Command]
    public void CmdDecrementToolCount(GameObject cabinet)
    {
        toolCabinent tc = cabinet.GetComponent<toolCabinent>();
        // Floored at 0: toolCount 0 stays 0 and 3 becomes 2.
        tc.removeHammer(Mathf.Max(tc.toolCount - 1, 0));
    }

    [Command]
    public void CmdDecrementScrap(GameObject box, float amount)
    {
        scrapBox sb = box.GetComponent<scrapBox>();
        // The new count is held to 0..120: scrapCount 10 with amount 25 gives -15, stored as 0.
        sb.removeScrap(Mathf.Clamp(sb.scrapCount - amount, 0, 120));
        RpcScrapBoxOpen(box);
    }

    // The transfer is done: the box takes the next one.
    [ClientRpc]
    void RpcScrapBoxOpen(GameObject box)
    {
        box.GetComponent<scrapBox>().open = true;
    }

    [Command]
    public void CmdSendDoorState(GameObject door, bool open)
    {
        door.GetComponent<Door>().isActive = open;
        RpcDoorState(door, open);
    }

    [ClientRpc]
    void RpcDoorState(GameObject door, bool open)
    {
        // isLocalPlayer here means the sender's own client, which already set the door before
        // sending.
        if (isServer || isLocalPlayer) return;
        door.GetComponent<Door>().isActive = open;
    }

    // The third argument is always false at the callers and is not used.
    [Command]
    public void CmdSendActiveState(GameObject obj, bool active, bool unused)
    {
        obj.GetComponent<deployableLadder>().isActive = active;
        RpcActiveState(obj, active);
    }

    [ClientRpc]
    void RpcActiveState(GameObject obj, bool active)
    {
        if (isServer || isLocalPlayer) return;
        obj.GetComponent<deployableLadder>().isActive = active;
    }

    // ---------- helm ----------
    [Command]
    public void CmdWheelMountRequest(GameObject station)
    {
        controlStation cs = station.GetComponent<controlStation>();
        // A seat that is already taken ignores the request, so two players racing for the wheel
        // can't both take it.
        if (cs.user != null)
        {
            return;
        }
        // For the host's own player the Rpc below calls Mount on the host itself, so seating it
        // here too would count overrideAI twice.
        if (!isLocalPlayer)
        {
            SeatWheel(cs, gameObject);
        }
        RpcMountWheel(station, gameObject);
    }

    [ClientRpc]
    void RpcMountWheel(GameObject station, GameObject player)
    {
        controlStation cs = station.GetComponent<controlStation>();
        // The pilot's own machine runs the full Mount; the others only copy the seat state, and
        // the server has already done it above.
        if (player == playercontrol.localPC)
        {
            cs.Mount(player);
        }
        else if (!isServer)
        {
            SeatWheel(cs, player);
        }
    }

    // What Mount does on machines other than the pilot's.
    static void SeatWheel(controlStation cs, GameObject player)
    {
        cs.user = player;
        cs.isActive = true;
        cs.node.pilot = player;
        // Counted up here and down in UnseatWheel, so each seat must be matched by exactly one
        // unseat.
        cs.node.overrideAI++;
    }

    [Command]
    public void CmdWheelDismount(GameObject station, GameObject user)
    {
        controlStation cs = station.GetComponent<controlStation>();
        // Ignores a request that doesn't match the current seat state, such as a second dismount
        // or one naming another player.
        if (!cs.isActive || cs.user != user)
        {
            return;
        }
        if (!isLocalPlayer)
        {
            UnseatWheel(cs);
        }
        RpcDismountWheel(station, user);
    }

    [ClientRpc]
    public void RpcDismountWheel(GameObject station, GameObject user)
    {
        controlStation cs = station.GetComponent<controlStation>();
        // Already empty on this machine, so overrideAI is not lowered a second time.
        if (!cs.isActive)
        {
            return;
        }
        if (user != null && user == playercontrol.localPC)
        {
            cs.Dismount();
        }
        else if (!isServer)
        {
            UnseatWheel(cs);
        }
    }

    static void UnseatWheel(controlStation cs)
    {
        cs.user = null;
        cs.isActive = false;
        cs.node.overrideAI--;
    }

    [Command]
    public void CmdSetShipTeam(int team, GameObject ship)
    {
        ship.GetComponent<shipManager>().team = team;
        // Clients get the team through playercontrol's Rpc, not one of this class.
        GetComponent<playercontrol>().RpcSetShipTeam(ship, team);
    }

    [Command]
    public void CmdSendControlState(GameObject ship, float vTurn, float fThrust, float uLift, bool port, bool starboard, bool aft, bool forward)
    {
        // Kept on the server only; nothing here sends these inputs to clients.
        shipManager sm = ship.GetComponent<shipManager>();
        sm.vTurn = vTurn;
        sm.fThrust = fThrust;
        sm.uLift = uLift;
        sm.firePort = port;
        sm.fireStarboard = starboard;
        sm.fireAft = aft;
        sm.fireForward = forward;
    }

    // ---------- cannons and projectiles ----------
    [Command]
    public void CmdFireCannon(GameObject cannon)
    {
        FireCannon(cannon, false);
    }

    /// <summary>
    /// Fires the cannon's projectile here (unless this player's own machine already fired it) and on
    /// the other clients. A serverShot (AI) resolves its hits on the server.
    /// </summary>
    public void FireCannon(GameObject cannon, bool serverShot)
    {
        fixedCannon fc = cannon.GetComponent<fixedCannon>();
        fc.p.serverShot = serverShot;
        // A player's shot was already fired on that player's machine; an AI shot or a remote
        // player's shot is fired here.
        if (serverShot || !isLocalPlayer)
        {
            fc.p.fire();
        }
        // A null shooter makes every client fire the copy; otherwise the shooter's client skips it
        // in the Rpc.
        RpcFireCannon(cannon, serverShot ? null : gameObject);
    }

    [ClientRpc]
    void RpcFireCannon(GameObject cannon, GameObject shooter)
    {
        if (isServer || (shooter != null && shooter == playercontrol.localPC)) return;
        fixedCannon fc = cannon.GetComponent<fixedCannon>();
        // Copies shown on clients always run with serverShot false, whatever the server used.
        fc.p.serverShot = false;
        fc.p.fire();
        fc.StartRecoil();
    }

    // Every copy of the cannon's harpoon is retired.
    [Command]
    public void CmdDestroyPoon(GameObject cannon)
    {
        cannon.GetComponent<fixedCannon>().p.CleanUp();
        RpcDestroyPoon(cannon);
    }

    [ClientRpc]
    void RpcDestroyPoon(GameObject cannon)
    {
        if (isServer) return;
        cannon.GetComponent<fixedCannon>().p.CleanUp();
    }

    // The other copies of the harpoon latch on at the same point (the server's pulls AI ships).
    [Command]
    public void CmdAttachHarpoon(GameObject cannon, GameObject target, Vector3 localPoint)
    {
        // The harpooner's own machine already attached its harpoon, so the server repeats it only
        // for remote senders.
        if (!isLocalPlayer)
        {
            cannon.GetComponent<fixedCannon>().p.GetComponent<Harpoon>().ForceAttach(target.transform, localPoint);
        }
        RpcAttachHarpoon(cannon, target, localPoint);
    }

    [ClientRpc]
    void RpcAttachHarpoon(GameObject cannon, GameObject target, Vector3 localPoint)
    {
        if (isServer || isLocalPlayer) return;
        cannon.GetComponent<fixedCannon>().p.GetComponent<Harpoon>().ForceAttach(target.transform, localPoint);
    }

    // ---------- damage ----------
    [Command]
    public void CmdDamagePart(GameObject part, float dmg)
    {
        // A missing or already dead part is ignored, so a late hit neither scores nor kills twice.
        shipPart sp = part == null ? null : part.GetComponent<shipPart>();
        if (sp == null || !sp.alive)
        {
            return;
        }
        Score(part, Hurt(sp, dmg));
        // hp was clamped at 0 in Hurt, so this catches exactly the hits that emptied the part.
        if (sp.hp <= 0)
        {
            Kill(new List<shipPart> { sp });
        }
    }

    [Command]
    public void CmdDamageManyParts(GameObject ship, int[] partNums, float dmg, float armorPen)
    {
        shipPart[] sps = damageManager.convertToSP(ship.GetComponent<shipProps>(), partNums);
        float[] dmgs = new float[sps.Length];
        for (int i = 0; i < sps.Length; i++)
        {
            // Armor is the part's damageReduction minus armorPen, never below 0, and the result
            // never goes below 0: dmg 30, reduction 10, pen 4 gives 24; pen 15 gives 30; reduction
            // 50, pen 0 gives 0.
            dmgs[i] = Mathf.Max(0, dmg - Mathf.Max(0, sps[i].props.damageReduction - armorPen));
        }
        // The whole volley scores as one entry against the ship.
        Score(ship, damageParts(sps, dmgs));
    }

    /// <summary>
    /// Server: damages each part by its own amount and kills the parts (and broken-off chunks) that
    /// reach 0 hp. Returns the total hp taken.
    /// </summary>
    public float damageParts(shipPart[] parts, float[] dmgs)
    {
        float total = 0;
        // Dead parts are collected and killed together after the loop, so Kill can group them by
        // ship and reconcile each ship once.
        List<shipPart> dead = new List<shipPart>();
        for (int i = 0; i < parts.Length; i++)
        {
            if (parts[i] == null || !parts[i].alive)
            {
                continue;
            }
            // parts and dmgs are read by the same index, so dmgs needs at least as many entries as
            // parts.
            total += Hurt(parts[i], dmgs[i]);
            if (parts[i].hp <= 0)
            {
                dead.Add(parts[i]);
            }
        }
        if (dead.Count > 0)
        {
            Kill(dead);
        }
        return total;
    }

    // Lowers hp first, then runs the part's effects with the change actually made.
    float Hurt(shipPart sp, float dmg)
    {
        float old = sp.hp;
        // Clamped to 0..maxHp, so negative dmg repairs. For hp 20 and dmg 50, hp becomes 0 and
        // applied is 20. For hp 95, maxHp 100 and dmg -10, hp becomes 100 and applied is -5.
        sp.hp = Mathf.Clamp(old - dmg, 0, sp.props.maxHp);
        float applied = old - sp.hp;
        damageManager.damageEffects(sp, applied);
        // Clients receive the absolute hp, so a missed message can't leave them out by a delta;
        // effects rerun with the same applied amount.
        RpcPartHp(sp.gameObject, sp.hp, applied);
        return applied;
    }

    [ClientRpc]
    void RpcPartHp(GameObject part, float hp, float applied)
    {
        if (isServer) return;
        shipPart sp = part.GetComponent<shipPart>();
        sp.hp = hp;
        damageManager.damageEffects(sp, applied);
    }

    static bool OnShip(shipPart sp)
    {
        // A part counts as on a ship when its parent carries shipProps; Kill uses this to decide
        // how to split the dead.
        return sp.transform.parent != null && sp.transform.parent.GetComponent<shipProps>() != null;
    }

    // Kills the dead parts and every chunk they break off; a ship with nothing left is destroyed.
    void Kill(List<shipPart> dead)
    {
        // A part that isn't on a ship is killed by itself, with an empty number list; clients take
        // the single-part branch of RpcKillParts when the target has no shipProps.
        foreach (shipPart sp in dead.Where(p => !OnShip(p)))
        {
            damageManager.instantKillPart(sp);
            RpcKillParts(sp.gameObject, new int[0]);
        }
        foreach (IGrouping<Transform, shipPart> onShip in dead.Where(OnShip).GroupBy(p => p.transform.parent))
        {
            List<shipPart> parts = onShip.ToList();
            // Each ship's dead parts are reconciled together, so the parts they held on also fall.
            // The single-part and many-part helpers are chosen by count.
            List<shipPart> killed = parts.Count == 1 ? damageManager.reconcileOrphans(parts[0]) : damageManager.reconcileManyOrphans(parts);
            foreach (shipPart p in killed)
            {
                // The list can hold parts that are already dead, and those are not killed again.
                if (p.alive)
                {
                    damageManager.instantKillPart(p);
                }
            }
            GameObject ship = onShip.Key.gameObject;
            RpcKillParts(ship, damageManager.convertToPNums(killed.ToArray()));
            // Null slots and dead parts don't count; a ship with no live part left is destroyed on
            // the server and then on the clients.
            if (!ship.GetComponent<shipProps>().parts.Any(p => p != null && p.alive))
            {
                damageManager.destroyShip(ship);
                ship.GetComponent<shipManager>().RpcDestroyShip();
            }
        }
    }

    // target is the ship (parts by number) or a standalone part (no numbers).
    [ClientRpc]
    void RpcKillParts(GameObject target, int[] partNums)
    {
        if (isServer) return;
        shipProps props = target.GetComponent<shipProps>();
        // Resolves the same parts that the server killed, from part numbers or from the single
        // part object.
        shipPart[] parts = props != null ? damageManager.convertToSP(props, partNums) : new shipPart[] { target.GetComponent<shipPart>() };
        foreach (shipPart p in parts)
        {
            if (p.alive)
            {
                damageManager.instantKillPart(p);
            }
        }
    }

    // Scoreboard: damage (0), repair (1, negative) or damage to the own team's ship (3).
    void Score(GameObject target, float applied)
    {
        // No entry when nothing changed, for example when a hit lands on a part that is already at
        // full hp.
        if (applied == 0 || GMData.GMDataScript == null || GMData.GMDataScript.scoreBoard == null)
        {
            return;
        }
        shipManager sm = target.transform.root.GetComponent<shipManager>();
        // The team comes from the root's shipManager; a target with none at its root counts as
        // plain damage (0).
        int type = applied < 0 ? 1 : (sm != null && sm.team == GetComponent<playerHP>().team ? 3 : 0);
        GMData.GMDataScript.AddScoreboardEntry(gameObject, scoreboardPosition, target, type, applied);
    }

    [ClientRpc]
    public void RpcServerDamagePlayer(float dmg, GameObject player)
    {
        if (isServer) return;
        player.GetComponent<playerHP>().hp -= dmg;
    }

    [Command]
    public void CmdDamageTree(int treeID)
    {
        // The tree is chopped by id on the server first, then on each client.
        pseudoTree.Chop(treeID);
        RpcDamageTree(treeID);
    }

    [ClientRpc]
    void RpcDamageTree(int treeID)
    {
        if (isServer) return;
        pseudoTree.Chop(treeID);
    }

    [Command]
    public void CmdMeleeHitEffect(int toolID)
    {
        RpcMeleeHitEffect(toolID);
    }

    // The other machines show the swing on this player's third-person body.
    [ClientRpc]
    void RpcMeleeHitEffect(int toolID)
    {
        // On the host, the host's own player skips it, while a remote player's swing plays there
        // as well.
        if (isLocalPlayer) return;
        GetComponent<playercontrol>().TPSkele.GetComponent<thirdPersonAnimationManager>().PlayToolHit(toolID);
    }

    [Command]
    public void CmdSendDropable(int dropID, GameObject part, Vector3 localPos, Quaternion localRot)
    {
        GameObject d = Instantiate(dropables[dropID]);
        // The object is parented and posed before Spawn; the Rpc after Spawn repeats the parenting
        // on clients, once the spawned object exists there to resolve.
        AttachDropable(d, part, localPos, localRot);
        NetworkServer.Spawn(d);
        RpcAttachDropable(d, part, localPos, localRot);
    }

    [ClientRpc]
    void RpcAttachDropable(GameObject d, GameObject part, Vector3 localPos, Quaternion localRot)
    {
        if (isServer) return;
        AttachDropable(d, part, localPos, localRot);
    }

    static void AttachDropable(GameObject d, GameObject part, Vector3 localPos, Quaternion localRot)
    {
        d.transform.parent = part.transform;
        d.transform.localPosition = localPos;
        d.transform.localRotation = localRot;
    }

    [Command]
    public void CmdSendChatMessage(string m, GameObject lobbySender, int team)
    {
        ChatManager.RecieveMessage(m, lobbySender, team);
    }

    // ---------- turrets ----------
    [Command]
    public void CmdTurretMountRequest(GameObject turretObj)
    {
        turret t = turretObj.GetComponent<turret>();
        // Turret seating follows the same occupied check and host rule as the wheel above.
        if (t.user != null)
        {
            return;
        }
        if (!isLocalPlayer)
        {
            SeatTurret(t, gameObject);
        }
        RpcMountTurret(turretObj, gameObject);
    }

    [ClientRpc]
    void RpcMountTurret(GameObject turretObj, GameObject player)
    {
        turret t = turretObj.GetComponent<turret>();
        if (player == playercontrol.localPC)
        {
            t.mount(player);
        }
        else if (!isServer)
        {
            SeatTurret(t, player);
        }
    }

    // What mount does on machines other than the gunner's: the turret's dummy stands in for the body.
    static void SeatTurret(turret t, GameObject player)
    {
        t.user = player;
        t.isActive = true;
        // Hides the gunner's body on this machine through that player's own commands component.
        player.GetComponent<commands>().toggleVisibility(false);
    }

    [Command]
    public void CmdTurretDismount(GameObject turretObj, GameObject user)
    {
        turret t = turretObj.GetComponent<turret>();
        if (!t.isActive || t.user != user)
        {
            return;
        }
        // Both guns stop on the server before the seat is freed, so an unseated turret doesn't
        // keep firing.
        t.g1On = false;
        t.g2On = false;
        if (!isLocalPlayer)
        {
            UnseatTurret(t);
        }
        RpcDismountTurret(turretObj, user);
    }

    [ClientRpc]
    public void RpcDismountTurret(GameObject turretObj, GameObject user)
    {
        turret t = turretObj.GetComponent<turret>();
        if (!t.isActive)
        {
            return;
        }
        if (user != null && user == playercontrol.localPC)
        {
            t.dismount();
        }
        else if (!isServer)
        {
            UnseatTurret(t);
        }
    }

    static void UnseatTurret(turret t)
    {
        if (t.user != null)
        {
            t.user.GetComponent<commands>().toggleVisibility(true);
        }
        t.user = null;
        t.isActive = false;
    }

    [Command]
    public void CmdEarlyReload(GameObject turretObj)
    {
        // The gunner's own client already reloaded, so the server repeats it only for remote
        // senders.
        if (!isLocalPlayer)
        {
            turretObj.GetComponent<turret>().EarlyReload();
        }
        RpcEarlyReload(turretObj);
    }

    [ClientRpc]
    void RpcEarlyReload(GameObject turretObj)
    {
        if (isServer || isLocalPlayer) return;
        turretObj.GetComponent<turret>().EarlyReload();
    }

    [Command]
    public void CmdSpoolLeft(GameObject turretObj, bool on)
    {
        // Spool state and aim (below) are set on the server only; nothing in this class sends them
        // to clients.
        turretObj.GetComponent<turret>().g1On = on;
    }

    [Command]
    public void CmdSpoolRight(GameObject turretObj, bool on)
    {
        turretObj.GetComponent<turret>().g2On = on;
    }

    [Command]
    public void CmdRotateTurret(GameObject turretObj, Quaternion rot)
    {
        turretObj.GetComponent<turret>().desiredRot = rot;
    }

    /// <summary>
    /// Shows or hides this player's third-person body (hidden while a turret's dummy stands in for it).
    /// </summary>
    public void toggleVisibility(bool visible)
    {
        GameObject body = GetComponent<playercontrol>().skeleton;
        if (body != null)
        {
            body.SetActive(visible);
        }
    }

    // ---------- match state ----------
    [ClientRpc]
    public void RpcStartEarlyEnd(int winner)
    {
        if (isServer) return;
        // The host already set the timer itself; only remote clients follow.
        GMData.GMDataScript.ToggleEarlyEndTimer(true, winner);
    }

    [ClientRpc]
    public void RpcEndEarlyEnd()
    {
        if (isServer) return;
        GMData.GMDataScript.ToggleEarlyEndTimer(false, -1);
    }

    [ClientRpc]
    public void RpcSyncVictoryPoints(int vp)
    {
        if (isServer) return;
        GMData.GMDataScript.SetVP(vp);
    }

    // ---------- ship building from a captain's save (AirshipGenerator.AsyncFileToShip) ----------
    [ClientRpc]
    public void RpcSyncShipTransform(GameObject ship, Quaternion rot, Vector3 pos, int savePosition)
    {
        if (isServer) return;
        ship.transform.rotation = rot;
        ship.transform.position = pos;
        float mass;
        Vector3 moi;
        shipProps props = ship.GetComponent<shipProps>();
        // Each client rebuilds the layout from its own copy of the captain's save at savePosition,
        // which gives the mass and inertia used below.
        props.buildInstructions = AirshipGenerator.SaveLayout(DMTeamManager.DMTM.captainShips[savePosition], out mass, out moi);
        Rigidbody rb = ship.GetComponent<Rigidbody>();
        rb.mass = mass;
        // The center of mass is pinned to the ship's origin instead of being worked out from the
        // colliders.
        rb.centerOfMass = Vector3.zero;
        rb.inertiaTensor = moi;
        // Sized to the layout's part count, so parts arriving by number have a slot; kinematic
        // holds the ship still until RpcResetKinematic.
        props.parts = new shipPart[props.buildInstructions.parts.Length];
        ship.tag = "newNode";
        rb.isKinematic = true;
    }

    [ClientRpc]
    public void RpcSyncPartFromSave(GameObject ship, GameObject part, int partNum)
    {
        if (isServer) return;
        // Reads the layout stored by RpcSyncShipTransform, so that Rpc has to reach this client
        // first for the same ship.
        shipProps.BuildInstructions layout = ship.GetComponent<shipProps>().buildInstructions;
        part.transform.parent = ship.transform;
        part.transform.localRotation = layout.partRotations[partNum];
        part.transform.localPosition = layout.partPositions[partNum];
        AirshipGenerator.registerPart(part, layout.neighbors[partNum].ToArray(), partNum, layout.groups[partNum]);
    }

    [ClientRpc]
    public void RpcResetKinematic(GameObject ship)
    {
        // Passes the call on to playercontrol's method of the same name on this player's object.
        GetComponent<playercontrol>().RpcResetKinematic(ship);
    }

    [ClientRpc]
    public void RpcFirstSetShipTeam(GameObject ship, int team)
    {
        GetComponent<playercontrol>().RpcSetShipTeam(ship, team);
    }
}
