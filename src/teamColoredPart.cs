/*
 * Fades the renderer material's _Team float toward the value given to SwapTeam, at one unit per
 * second.
 */
using UnityEngine;

public class TeamColoredPart : MonoBehaviour
{
	public Renderer r;
	float timer;
	float target;
	bool arrived;
	string teamProp = "_Team";
	public void SwapTeam(int t)
	{
		target = t;
		arrived = false;
	}
	void Update()
	{
		if (!arrived)
		{
			// Targets below 0.5 count down and others count up; on overshoot, the timer snaps to
			// the target and the fading stops.
			if (target < 0.5f)
			{
				timer -= Time.deltaTime;
				if (timer < target)
				{
					arrived = true;
					timer = target;
					r.material.SetFloat(teamProp, target);
				}
			}
			else
			{
				timer += Time.deltaTime;
				if (timer > target)
				{
					arrived = true;
					timer = target;
					r.material.SetFloat(teamProp, target);
				}
			}
			r.material.SetFloat(teamProp, timer);
		}
	}
}
