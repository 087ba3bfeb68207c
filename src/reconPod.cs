/*
 * Lets a player set the ship containing this pod as their home ship, and plays a door
 * open-and-close animation with particles each time its busy flag clears. Awake hooks initProps
 * and disableSpecial onto the shipPart delegates. initProps registers the pod's pressure draw with
 * the root shipManager and adds the pod to the parent node's shipProps reconPods list;
 * disableSpecial undoes both steps. The pod draws pressure only while busy.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;

public class reconPod : Activatable
{
    bool _busy;
    public GameObject podDoor;
    public GameObject particleEmit;
    GameObject node;
    public Vector3 respawnPosition;
    public shipPart partData;

	public bool busy {
		get { return _busy; }
        set {
            // The animation starts only when busy goes from true to false while the object is
            // active, so setting false twice in a row plays it once.
            if (_busy && !value && gameObject.activeSelf) {
                StartCoroutine(openClose());
            }

            _busy = value;
        }
    }

    public override void Awake()
    {
        base.Awake();
        partData = GetComponent<shipPart>();
        GetComponent<shipPart>().initialize += initProps;
        GetComponent<shipPart>().disablePart += disableSpecial;
    }

    public override void Activate (GameObject activator)
    {
         activator.transform.parent.gameObject.GetComponent<playercontrol>().homeShip = transform.root.gameObject;
    }

    public override string GetNote ()
    {

        if(playercontrol.localPC.GetComponent<playercontrol>().homeShip == null || transform.root != playercontrol.localPC.GetComponent<playercontrol>().homeShip.transform)
        {
            return "Set Homeship";
        } else {
            return "Current Homeship";
        }

    }

    int GetPressureDraw()
    {
        // For example, a pressureDraw of 5 gives 5 while busy and 0 otherwise.
        return partData.props.pressureDraw * ((busy) ? 1 : 0);
    }

    public void initProps()
    {
        transform.root.GetComponent<shipManager>().SubscribeDraw(GetPressureDraw);
        // node is the parent object, the same one disableSpecial reads directly when it removes
        // the pod from the list.
        node = gameObject.transform.parent.gameObject;
        node.GetComponent<shipProps>().reconPods.Add(this);
    }

    public void disableSpecial()
    {
        transform.root.GetComponent<shipManager>().UnsubscribeDraw(GetPressureDraw);
        gameObject.transform.parent.GetComponent<shipProps>().reconPods.Remove(this);
    }

    /// <summary>
    /// The door swings to 90 degrees over 0.5 seconds, holds for 0.25 seconds and swings back over
    /// 0.5 seconds. Time is counted with Time.deltaTime added after each end-of-frame yield.
    /// </summary>
    IEnumerator openClose()
    {

        float timer = 0f;
        particleEmit.GetComponent<ParticleSystem>().Play();

        while(timer < 0.5f)
        {
            podDoor.transform.localRotation = Quaternion.Euler(new Vector3(-90, 0, 90 * Mathf.Clamp01(timer / 0.5f)));
            yield return new WaitForEndOfFrame();
            timer += Time.deltaTime;
        }
        timer = 0;
        while(timer < 0.25f)
        {
            yield return new WaitForEndOfFrame();
            timer += Time.deltaTime;
        }
        // Starting from 0.5 makes closing mirror opening: timer / 0.5 falls from 1 to 0.
        timer = 0.5f;
        while(timer > 0f)
        {
            podDoor.transform.localRotation = Quaternion.Euler(new Vector3(-90, 0, 90 * Mathf.Clamp01(timer / 0.5f)));
            yield return new WaitForEndOfFrame();
            timer -= Time.deltaTime;
        }

        particleEmit.GetComponent<ParticleSystem>().Stop();

    }
}
