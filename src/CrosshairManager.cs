/*
 * Drives the on-screen crosshair: two brackets that bloom outward and spin on their pivots, a
 * centre dot, an action text and hit-marker ticks that fade out. Start stores this instance in the
 * static crosshair field, takes the right bracket's starting x as the rest offset and clears the
 * text. Each Update lays out the brackets according to bloomMode. "static" leaves them alone,
 * "turret" reads offsets and spin from the turret given to setBloomMode, and "additive" sums
 * decaying entries queued by addBloom and applies spinOverride. HitMarker restarts a timer that
 * Update turns into the ticks' fading alpha.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using UnityEngine.UI;

public class CrosshairManager : MonoBehaviour {
	public static CrosshairManager crosshair;
	public Text actText;

	public RectTransform lBracket, rBracket, lPivot, rPivot;
	/// <summary>
	/// In additive mode each unit is 180 degrees of pivot rotation, so 0.5 turns both brackets by
	/// 90 degrees.
	/// </summary>
	public float spinOverride; // aka channel timer.
	public GameObject dot;
	
	public float gain;
	/// <summary>
	/// Rest distance of the brackets from the centre. The left bracket mirrors it as a negative x.
	/// </summary>
	private float initBloom;
	
	public float baseBloomMult; // general multiplier to account for movement

	private turret bloomSource;
	

	/// <summary>
	/// Assigning through this property also reapplies the scale; writing the serialized field
	/// directly does not.
	/// </summary>
	private float crosshairSize{ // just in case
		get { return _crosshairSize; }
		set { _crosshairSize = value; rescaleCrosshair (); }
	}

	[Range(0f,3f)]
	public float _crosshairSize; // for future rescaling as necessary

	void Start(){ // assignments

		crosshair = this;
		rescaleCrosshair ();
		initBloom = rBracket.anchoredPosition.x;

		SetText (string.Empty);
    }

	void rescaleCrosshair(){
		transform.localScale = Vector3.one * crosshairSize;
	}

	/// <summary>
	/// Calls made outside additive mode are dropped, not kept for later. Each entry pushes both
	/// brackets out by gain times mag, and that push shrinks linearly to zero over dur seconds.
	/// </summary>
	public void addBloom(float mag, float dur){
		if (bloomMode != "additive")
			return;

        CHBloom newBloom = new CHBloom();
        newBloom.magnitude = mag;
        newBloom.duration = dur;
        bloomQueue.Add(newBloom);
    }

    public void toggleDot(bool state){
        dot.SetActive(state);
    }

	/// <summary>
	/// Both pivots are reset so spin from the previous mode does not carry over. turr is stored
	/// only for "turret" mode, which Update then reads every frame.
	/// </summary>
	public void setBloomMode(string mode, turret turr = null){
		bloomMode = mode;
		rPivot.localRotation = Quaternion.identity;
		lPivot.localRotation = Quaternion.identity;
		if (mode == "turret") {
			bloomSource = turr;
		}
	}

	public void SetText(string note){
		actText.text = note;
	}

	// bloom settings
	private string bloomMode = "additive";	// static, turret, or additive

	public class CHBloom{
		public float time = 0f;
		public float magnitude = 1f;
		public float duration = 1f;
    }

	// bloom stuff
	private List<CHBloom> bloomQueue = new List<CHBloom>();


	// hit markers
	public Image[] hitMarkerTicks; // two horizontal and two vertical

	private float hmTimer;
	public float hmDisplayTime;
	private Color hmColor;
	public AnimationCurve hmFalloffCurve;

	
	void Update(){
	
		// update bracket position if there are any bloom states
		switch(bloomMode){
			case "static":
                break;
			case "turret":
                // Positions are rebuilt from initBloom every frame before offsets are added, so
                // offsets never pile up across frames.
                rBracket.anchoredPosition = new Vector2(initBloom, 0f);
                lBracket.anchoredPosition = new Vector2(-initBloom, 0f);

                rBracket.anchoredPosition += new Vector2(gain / 3 * bloomSource.GetBloomR(), 0f);
                lBracket.anchoredPosition -= new Vector2(gain / 3 * bloomSource.GetBloomL(), 0f);
                rPivot.localRotation = Quaternion.Euler(new Vector3(0f, 0f, bloomSource.GetSpinR() * 360f));
                lPivot.localRotation = Quaternion.Euler(new Vector3(0f, 0f, bloomSource.GetSpinL() * 360f));
            break;	
			case "additive":
				rBracket.anchoredPosition = new Vector2(initBloom * baseBloomMult, 0f);
				lBracket.anchoredPosition = new Vector2(-initBloom * baseBloomMult, 0f);
				
				foreach(CHBloom bloom in bloomQueue){
					bloom.time+=Time.deltaTime;  // because this is a struck independant of turret copies that may exist, use static bloom states.

					if(bloom.time < bloom.duration){
						// Example: gain 10, magnitude 2, duration 1, time 0.25 gives 10*2*0.75 =
						// 15 units outward on each side.
						rBracket.anchoredPosition += new Vector2(gain * bloom.magnitude * (1f - (bloom.time/bloom.duration)),0f);
						lBracket.anchoredPosition -= new Vector2(gain * bloom.magnitude * (1f - (bloom.time/bloom.duration)),0f);
					}
				}
				// Only the head entry is checked, so at most one entry is removed per frame.
				// Expired entries behind it add nothing, because their time is no longer below
				// duration.
				if(bloomQueue.FirstOrDefault()!=null && (bloomQueue[0].duration < bloomQueue[0].time)){
					bloomQueue.RemoveAt(0);
				}
				
				rPivot.localRotation = Quaternion.Euler(new Vector3(0f, 0f, spinOverride * 180f));
				lPivot.localRotation = Quaternion.Euler(new Vector3(0f, 0f, spinOverride * 180f));
			break;
		}

		// hitMarker:
		hmTimer -= Time.deltaTime;
		hmTimer = Mathf.Clamp01 (hmTimer);

        // A curve value of 0 gives fully transparent white and 1 gives opaque white.
        hmColor = Color.Lerp(new Color(1f,1f,1f,0f), Color.white, hmFalloffCurve.Evaluate(hmTimer /hmDisplayTime));

		foreach (Image tick in hitMarkerTicks) {
			tick.color = hmColor;
		}
	}

	/// <summary>
	/// Restarts the fade from full; calling it again mid-fade starts the fade over.
	/// </summary>
	public void HitMarker(int ding = -1){
		hmTimer = hmDisplayTime;
	}
}
