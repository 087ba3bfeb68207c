using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A cannon's pooled shot (one per cannon, kept inactive between shots). fire() launches it from the
/// barrel; it flies with drop, checks one step ahead and explodes on what it meets. Only the shooter's
/// machine, or the server for a serverShot, deals the damage.
/// </summary>
public class projectile : MonoBehaviour
{
    public fixedCannon c;
    public int pID;
    public GameObject sender;
    public bool serverShot;
    public float damage;
    public float armorPen;
    public float speed = 100f;
    public float drop;
    public float blastRadius = 0.5f;
    public float lifeTime = 10f;
    public GameObject explosion;

    public Vector3 moveForce;
    public RaycastHit predict;
    public Vector3 pointOfImpact;
    public float timeAlive;

    const int hitMask = 655617;

    public void fire()
    {
        // The barrel points along the cannon's -z; the spread is the cannon's seeded random offset.
        transform.parent = null;
        transform.position = c.transform.TransformPoint(c.projSpawnPoint);
        Vector3 dir = -c.transform.forward + c.baseAccuracy * c.transform.TransformDirection(c.randomCV2());
        moveForce = dir.normalized * speed;
        transform.forward = moveForce;
        sender = c.slaveMode ? c.master.user : c.shipMan.pilot;
        timeAlive = 0;
        gameObject.SetActive(true);
        ExtraFire();
    }

    public virtual void FixedUpdate()
    {
        timeAlive += Time.fixedDeltaTime;
        moveForce += drop * Time.fixedDeltaTime * Vector3.down + SpeedAdjust() + Turn();
        if (moveForce != Vector3.zero)
        {
            transform.forward = moveForce;
        }
        Physics.Raycast(new Ray(transform.position, moveForce), out predict, moveForce.magnitude * Time.fixedDeltaTime * 1.1f, hitMask);
        if (predict.collider != null)
        {
            pointOfImpact = predict.point;
            transform.position = predict.point;
            explode();
            CleanUp();
            return;
        }
        transform.Translate(moveForce * Time.fixedDeltaTime, Space.World);
        if (timeAlive > lifeTime)
        {
            CleanUp();
        }
    }

    public virtual void ExtraFire() { }
    public virtual void ExtraDetonate() { }
    public virtual Vector3 SpeedAdjust() { return Vector3.zero; }
    public virtual Vector3 Turn() { return Vector3.zero; }

    /// <summary>
    /// Damages the ship parts and players within blastRadius of predict.point, shifted by armour as
    /// elsewhere: each part takes damage minus what of its damageReduction armorPen does not cancel.
    /// </summary>
    public void explode()
    {
        List<shipPart> parts = new List<shipPart>();
        List<float> dmgs = new List<float>();
        List<playerHP> players = new List<playerHP>();
        foreach (Collider col in Physics.OverlapSphere(predict.point, blastRadius, hitMask))
        {
            if (col.transform.IsChildOf(transform))
            {
                continue;
            }
            GameObject hit = col.GetComponent<subPart>() != null ? col.GetComponent<subPart>().rootPart : col.gameObject;
            shipPart sp = hit.GetComponent<shipPart>();
            playerHP php = col.transform.root.GetComponent<playerHP>();
            if (sp != null && sp.alive && !parts.Contains(sp))
            {
                parts.Add(sp);
                dmgs.Add(Mathf.Max(0, damage - Mathf.Max(0, sp.props.damageReduction - armorPen)));
            }
            else if (sp == null && php != null && php.hp > 0 && !players.Contains(php))
            {
                players.Add(php);
            }
        }

        if (sender != null && sender == playercontrol.localPC)
        {
            for (int i = 0; i < parts.Count; i++)
            {
                sender.GetComponent<commands>().CmdDamagePart(parts[i].gameObject, dmgs[i]);
            }
            foreach (playerHP php in players)
            {
                sender.GetComponent<playerHP>().CmdSendDamage(damage, php.gameObject);
                php.hp -= damage;
            }
            if (parts.Count + players.Count > 0)
            {
                CrosshairManager.crosshair.HitMarker();
            }
        }
        else if (serverShot && commands.cmds != null)
        {
            commands.cmds.damageParts(parts.ToArray(), dmgs.ToArray());
            foreach (playerHP php in players)
            {
                php.hp -= damage;
                commands.cmds.RpcServerDamagePlayer(damage, php.gameObject);
            }
        }

        if (explosion != null)
        {
            Destroy(Instantiate(explosion, predict.point, Quaternion.identity), 3f);
        }
        ExtraDetonate();
    }

    public void CleanUp()
    {
        transform.parent = null;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Explodes where it is (a missile shot down as a standalone part).
    /// </summary>
    public void Detonate()
    {
        predict.point = transform.position;
        explode();
        CleanUp();
    }
}
