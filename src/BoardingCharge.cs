using UnityEngine;

/// <summary>
/// A charge that is planted on an enemy ship part (commands.CmdSendDropable spawns dropables[dropID]);
/// it is used up once planted.
/// </summary>
public class BoardingCharge : toolBase
{
    public int dropID;

    public override void PrimaryHit()
    {
        if (am.DropCharge())
        {
            am.pc.GetComponent<playerInventory>().DropActiveTool();
        }
    }

    public override void SecondaryHit()
    {
        PrimaryHit();
    }
}
