/*
 * Shows or hides parts of a player body model from two flags and two indices.
 */
using UnityEngine;

public class PlayerDummy : MonoBehaviour
{
    [SerializeField]
    private GameObject captainBand;
    [SerializeField]
    private GameObject mustache;
    [SerializeField]
    private GameObject[] helmets;
    [SerializeField]
    private GameObject[] rightLegs;
    [SerializeField]
    private GameObject rightFoot;

    public void ConfigureBody(bool captain, bool mod, int helm, int rightLeg)
    {
        captainBand.SetActive(captain);
        mustache.SetActive(mod);
        // A helm index outside the array hides every helmet, and the same holds for rightLeg and
        // the legs.
        for (int i = 0; i < helmets.Length; i++)
            helmets[i].SetActive(i == helm);
        for (int i = 0; i < rightLegs.Length; i++)
            rightLegs[i].SetActive(i == rightLeg);
        // Only leg variants 0 and 1 set the foot; any other value leaves it as it was.
        switch (rightLeg)
        {
            case 0://full length
                rightFoot.SetActive(true);
                break;
            case 1://no foot
                rightFoot.SetActive(false);
                break;
        }
    }
}
