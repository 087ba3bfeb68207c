using UnityEngine;

/// <summary>
/// The third-person body others see: its held-tool models (by toolID), the team-coloured parts and
/// the eye glow that fades with hp.
/// </summary>
public class thirdPersonAnimationManager : MonoBehaviour
{
    public GameObject[] tools;
    public PlayerDummy playerDummy;
    public Renderer[] ColorableRends;
    public Animator a;

    // The eye material of each colourable renderer (the slots playerHP.ConfigureEyeColor sets).
    static readonly int[] eyeSlots = { 1, 2, 1, 3 };

    public void SetGlow(float hpFraction)
    {
        for (int i = 0; i < ColorableRends.Length && i < eyeSlots.Length; i++)
        {
            Material[] mats = ColorableRends[i].materials;
            if (eyeSlots[i] < mats.Length && mats[eyeSlots[i]] != null)
            {
                mats[eyeSlots[i]].SetColor("_EmissionColor", mats[eyeSlots[i]].color * hpFraction);
            }
        }
    }

    public void ShowTool(int toolID)
    {
        for (int i = 0; i < tools.Length; i++)
        {
            tools[i].SetActive(i == toolID);
        }
    }

    public void PlayToolHit(int toolID)
    {
        ShowTool(toolID);
        a.SetTrigger("hit");
    }
}
