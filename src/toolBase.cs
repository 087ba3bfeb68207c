using UnityEngine;

/// <summary>
/// A hand tool. While the local player holds it, the left mouse button plays the arms' "attack1"
/// and the right one "attack2"; the animation's hit event (animationManager.hit) then calls
/// PrimaryHit or SecondaryHit. By default primary is a melee swing (or a shot for a firearm) and
/// secondary a repair.
/// </summary>
public class toolBase : MonoBehaviour
{
    public int toolID;
    public Vector3 heldPosition;
    public Vector3 heldRotation;
    public float fatness, reach, damage, armorPen, repairVal;
    public bool firearm;
    public float spread;
    public GameObject a1HitSuccess, a1HitFail, a1HitMiss, a2HitSuccess, a2HitFail;

    protected animationManager am;
    int attack1Hash, attack2Hash;

    void Awake()
    {
        attack1Hash = Animator.StringToHash("attack1");
        attack2Hash = Animator.StringToHash("attack2");
    }

    void Update()
    {
        if (am == null)
        {
            am = GetComponentInParent<animationManager>();
        }
        if (am == null || am.pc == null || am.pc.activeTool != this || am.pc.gameObject != playercontrol.localPC)
        {
            return;
        }
        if (am.pc.movementOverride || Cursor.lockState != CursorLockMode.Locked || !am.a.GetCurrentAnimatorStateInfo(0).IsTag("idle"))
        {
            return;
        }
        if (Input.GetButtonDown("lmb"))
        {
            am.hitMode = 0;
            am.a.SetTrigger(attack1Hash);
        }
        else if (Input.GetButtonDown("rmb"))
        {
            am.hitMode = 1;
            am.a.SetTrigger(attack2Hash);
        }
    }

    /// <summary>
    /// Camera-local offset of a shot at 30 units, within spread.
    /// </summary>
    public Vector3 GetSpread()
    {
        return Random.insideUnitCircle * spread;
    }

    public virtual void PrimaryHit()
    {
        if (firearm)
        {
            am.FirearmAttack();
        }
        else
        {
            am.damageEvent();
        }
    }

    public virtual void SecondaryHit()
    {
        am.repairEvent();
    }
}
