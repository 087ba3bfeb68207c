/*
 * Stores a part's properties, health and alive state, and exposes two delegate chains, initialize
 * and disablePart, that other components on the part append to. Awake adds its own InitSelf and
 * DisableSelf handlers, which reset health and handle destruction. Start fires initialize for
 * child parts of a ship whose shipProps is flagged isPrefab. Standalone parts copy their
 * properties from buildGO's cubeProps instead.
 */
using UnityEngine;

public class shipPart : MonoBehaviour {

	public partProps props;
	public int partNum;
	public bool root;
	public bool active;
	public int groupNum;
	public float hp;
    public bool alive;
    public GameObject debris;
    public GameObject damageSoundSource;
	[SerializeField] bool standalone;

	public GameObject buildGO;

	public delegate void InitPart();

	public InitPart initialize;

	public delegate void DisablePart();

	public DisablePart disablePart;

	void Awake()
	{
		initialize += InitSelf;
		disablePart += DisableSelf;
	}

	public void Start()
	{
		// Runs only for non-root objects whose root has shipProps with isPrefab set.
		if (transform.root != transform && transform.root.gameObject.GetComponent<shipProps>().isPrefab) {
			initialize ();
		}

		if (standalone) {
			if (buildGO != null) {
				syncProps ();
			}
			hp = props.maxHp;
            alive = true;
        }
	}

	public void OnEnable()
	{
		hp = props.maxHp;
        alive = true;
	}

	void InitSelf()
	{
		hp = props.maxHp;
        alive = true;
	}

	void DisableSelf()
	{
        if (debris != null)
        {
            // Debris spawns at the centre-of-mass offset and is destroyed after one second.
            Destroy(Instantiate(debris, transform.TransformPoint(props.COMOff), Quaternion.identity), 1f);
        }
        alive = false;
        // Standalone parts return before any parent mass change, and a standalone Missile
        // detonates through its projectile component.
        if (standalone) {
			if (GetComponent<Missile>() != null) {
				GetComponent<projectile> ().Detonate ();
			}
			return;
		}
		// Takes this part's mass off the parent rigidbody; a root part also lowers the ship's root
		// count.
		transform.parent.gameObject.GetComponent<Rigidbody> ().mass -= props.mass;
		if (root) {
			transform.root.gameObject.GetComponent<shipManager>().decreaseRootCt ();
		}
	}


	public void syncProps()
	{
		props.type = buildGO.GetComponent<cubeProps> ().type;
		props.maxHp = buildGO.GetComponent<cubeProps> ().maxHp;
		props.mass = buildGO.GetComponent<cubeProps> ().mass;
		props.thrust = buildGO.GetComponent<cubeProps> ().thrust;
		props.COMOff = buildGO.GetComponent<cubeProps> ().COMOffset;
		props.pressure = buildGO.GetComponent<cubeProps> ().pressure;
		props.pressureDraw = buildGO.GetComponent<cubeProps> ().pressureDraw;	
		props.damageReduction = buildGO.GetComponent<cubeProps> ().damageReduction;
	}


}
