/*
 * Moves a door between closed and open by pushing an animator float toward +1 or -1 each frame.
 * Players on the ship's team can toggle it; Activate sends the new state through the activator's
 * commands component and then sets it locally.
 */
using UnityEngine;
using UnityEngine.Networking;

public class Door : Activatable
{
	private bool _isActive;
	public Animator a;
	private int activeHash;
	public bool isActive
	{
		get { return _isActive; }
		set { _isActive = value; }
	}
	public override void Awake()
	{
		base.Awake();
		activeHash = Animator.StringToHash("active");
	}
	void Update()
	{
		// CompareTo gives 1 when open and -1 when closed, so the float moves by deltaTime/1.5 per
		// frame and a full swing from -1 to 1 takes three seconds.
		a.SetFloat(activeHash, Mathf.Clamp(a.GetFloat(activeHash) + (isActive.CompareTo(!isActive)) * Time.deltaTime / 1.5f, -1, 1));
	}
	public override string GetNote()
	{
		if (sm.team == playercontrol.localPC.GetComponent<playerHP>().team)
		{
			if (isActive == false)
			{
				return "Open";
			}
			else
			{
				return "Close";
			}
		}
		else return "Locked";
	}

	public override void Activate(GameObject activator)
	{
		if (sm.team == playercontrol.localPC.GetComponent<playerHP>().team)
		{
			if (isActive == false)
			{
				activator.transform.root.gameObject.GetComponent<commands>().CmdSendDoorState(gameObject, true);
				isActive = true;
			}
			else if (isActive == true)
			{
				activator.transform.root.gameObject.GetComponent<commands>().CmdSendDoorState(gameObject, false);
				isActive = false;
			}
		}
	}
}
