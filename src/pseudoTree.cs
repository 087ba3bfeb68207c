using UnityEngine;

/// <summary>
/// A tree players can chop down; commands.CmdDamageTree finds it by treeID.
/// </summary>
public class pseudoTree : MonoBehaviour
{
    public int treeID;
    public int hitsLeft = 5;

    public static void Chop(int treeID)
    {
        foreach (pseudoTree t in FindObjectsOfType<pseudoTree>())
        {
            if (t.treeID == treeID)
            {
                t.hitsLeft--;
                if (t.hitsLeft <= 0)
                {
                    t.gameObject.SetActive(false);
                }
            }
        }
    }
}
