/*
 * Validates the garage ship before loading a battle scene: checks on chunk count, firepower, part
 * count, respawn chamber, lift and mass each overwrite one failure code, and the last failing
 * check picks which warning shows for five seconds. On success it records the ship name,
 * autosaves, hides the built parts, then either starts an asynchronous verification coroutine or
 * unlocks the cursor and enters the battle directly.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class migrateToBattle : MonoBehaviour
{
    public GameObject shipNode;
    public GameObject ground;
    private Vector3 MoI;
    public GameObject cam;
    public GameObject bottle;
    public GameObject warning;
    public GameObject vFailedWarning;
    public GameObject warcrimeWarning;
    public GameObject pctWarning;
    public GameObject respawnWarning;
    public GameObject tooMuchLiftWarning;
    public GameObject notEnoughLiftWarning;
    public GameObject tooMuchMassWarning;

    [SerializeField]
    private bool RequireVerification;

    private void Awake()
    {
    }

    public void migrate(string scene)
    {
        // The checks do not stop at the first failure: a ship with 800 parts and no respawn
        // chamber ends with code 4, because later assignments overwrite earlier ones.
        int fail = 0;
        garage garageObj = garage.garageObj.GetComponent<garage>();
        if (cam.GetComponent<focus>().chunks.Count() > 1)
        {
            fail = 1;
        }
        if (garageObj.totalFirepower > garageObj.totalMass * 10)
        {
            fail = 2;
        }
        if (garageObj.partCount > 700)
        {
            fail = 3;
        }
        // A respawn chamber is only required once at least one part exists.
        if (!garageObj.partsList.Contains("Respawn Chamber") && garageObj.partsThatExist.Count > 0)
        {
            fail = 4;
        }
        // Lift divided by 10 must lie between mass and 1.5 × mass: with mass 1000, totalLift 12000
        // gives 1200 and passes, 16000 gives 1600 and fails with 5, and 9000 gives 900 and fails
        // with 6.
        if (garageObj.totalLift / 10 > garageObj.totalMass * 1.5f)
        {
            fail = 5;
        }
        if (garageObj.totalLift / 10 < garageObj.totalMass)
        {
            fail = 6;
        }

        if (garageObj.totalMass > 30000)
        {
            fail = 7;
        }

        switch (fail)
        {
            case 0:
                // Stores the selected ship name under the PlayerPrefs key lastShip before saveName
                // is switched to autosave.
                PlayerPrefs.SetString("lastShip", garage.garageObj.GetComponent<garage>().nameLoader.GetComponent<Dropdown>().captionText.text);

                garageObj.saveName = "autosave";
                garageObj.hardSave();
                foreach (cubeProps cube in ground.GetComponent<garage>().partsThatExist)
                {
                    // Parts are deactivated rather than destroyed.
                    cube.gameObject.SetActive(false);
                }
                if(RequireVerification)
                {
                    // The coroutine receives this component, giving it access to
                    // VerificationFailed and EnterBattle.
                    StartCoroutine(AirshipGenerator.AyncLoad(ground.GetComponent<garage>(), this, scene));
                }
                else
                {
                    Cursor.visible = true;
                    Cursor.lockState = CursorLockMode.None;
                    EnterBattle(scene);
                }                
                break;
            case 1:
                warning.SetActive(true);
                StartCoroutine(warningFade(warning));
                break;
            case 2:
                warcrimeWarning.SetActive(true);
                StartCoroutine(warningFade(warcrimeWarning));
                break;
            case 3:
                pctWarning.SetActive(true);
                StartCoroutine(warningFade(pctWarning));
                break;
            case 4:
                respawnWarning.SetActive(true);
                StartCoroutine(warningFade(respawnWarning));
                break;
            case 5:
                tooMuchLiftWarning.SetActive(true);
                StartCoroutine(warningFade(tooMuchLiftWarning));
                break;
            case 6:
                notEnoughLiftWarning.SetActive(true);
                StartCoroutine(warningFade(notEnoughLiftWarning));
                break;
            case 7:
                tooMuchMassWarning.SetActive(true);
                StartCoroutine(warningFade(tooMuchMassWarning));
                break;
        }
    }

    public void VerificationFailed()
    {
        vFailedWarning.SetActive(true);
        StartCoroutine(warningFade(vFailedWarning));
    }

    public void EnterBattle(string scene)
    {
        GameObject temp;
        temp = Instantiate(bottle);
        // The new instance gets the serialized ship and the focus part list before the scene
        // switch is requested.
        temp.GetComponent<localPlayer>().shipFile = AirshipGenerator.GarageToFile();
        temp.GetComponent<localPlayer>().buildParts = cam.GetComponent<focus>().obj;
        SceneManager.LoadScene(scene);
    }
    IEnumerator warningFade(GameObject w)
    {
        // Each call starts its own timer, so clicking again while a warning shows does not extend
        // it; the first timer to finish hides it.
        yield return new WaitForSeconds(5);
        w.SetActive(false);
    }
}
