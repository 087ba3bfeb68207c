using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;


//This class is the interface for vehicle properties and interactions AS WELL as the ship's builder's handler
public class shipProps : MonoBehaviour
{
    public shipPart[] parts;
    public HashSet<balloon> liftParts;
    public HashSet<propellor> thrustParts;
    public HashSet<rudder> vRudders;
    public HashSet<engine> engines;
    public HashSet<ballast> uThrustParts;
    public HashSet<GameObject> weapons;
    public HashSet<controlStation> controlStations;
    public List<reconPod> reconPods;

    public float rudderTorque = 0f;
    public float PropellorThrust = 0f;
    public float PropellorTorque = 0f;
    public float ballastThrust = 0f;

    public GameObject controlStation;
    public HashSet<shipPart> portsideCannons;
    public HashSet<shipPart> starboardCannons;
    public HashSet<shipPart> aftCannons;
    public HashSet<shipPart> forwardCannons;

    public int rootCt;

    public HashSet<GameObject> passengers;

    public TeamColoredPart[] TeamColoredParts;


    public bool isPrefab = false;
    public GameObject prefab;

    public int partsAdded = 0;

    //this is the matrix that maps each point in the ship's volume to the index of the part occupying it
    private int[,,] colMatrix; 

    //the extents of the vehicle!
    private float frontExtent = 0;
    private float backExtent = 0;
    private float topExtent = 0;
    private float bottomExtent = 0;
    private float leftExtent = 0;
    private float rightExtent = 0;
    private int sizeBuffer = 5;//we buffer the extents by this amount on every side

    //these variables keep track of the ship's physical size below
    public int width;
    public int length;
    public int height;
    public Vector3 size;
    public Vector3 moi;
    public Vector3 colMatrixOffset;

    //video game stuff, meh.
    public GameObject blip;
    public SpriteRenderer blipRend;

    //These are the instructions for generating the ship
    public struct BuildInstructions
    {
        public Vector3[] partPositions;
        public Quaternion[] partRotations;
        public shipPart[] parts;
        public List<int>[] neighbors;
        public int[] groups;
    }
    public BuildInstructions buildInstructions;


    private void Awake()
    {
        // The sets are created here so parts can register during setup, before any building
        // starts.
        liftParts = new HashSet<balloon>();
        thrustParts = new HashSet<propellor>();
        vRudders = new HashSet<rudder>();
        engines = new HashSet<engine>();
        uThrustParts = new HashSet<ballast>();
        weapons = new HashSet<GameObject>();
        controlStations = new HashSet<controlStation>();
        reconPods = new List<reconPod>();
        portsideCannons = new HashSet<shipPart>();
        starboardCannons = new HashSet<shipPart>();
        aftCannons = new HashSet<shipPart>();
        forwardCannons = new HashSet<shipPart>();
        passengers = new HashSet<GameObject>();
    }

    //run this whenever you add a part to the ship's dynamic model
    public void checkExtents(Vector3 pos)
    {
        // Extents start at 0, so the origin is always inside. An extent only moves once a position
        // passes it, and then it lands sizeBuffer beyond that position. With a buffer of 5, a part
        // at x = 5 sets rightExtent to 10, and a later part at x = 7 leaves it there.
        if (pos.x > rightExtent)
        {
            rightExtent = pos.x + sizeBuffer;
        }
        if (pos.y > topExtent)
        {
            topExtent = pos.y + sizeBuffer;
        }
        if (pos.z > frontExtent)
        {
            frontExtent = pos.z + sizeBuffer;
        }
        if (pos.x < leftExtent)
        {
            leftExtent = pos.x - sizeBuffer;
        }
        if (pos.y < bottomExtent)
        {
            bottomExtent = pos.y - sizeBuffer;
        }
        if (pos.z < backExtent)
        {
            backExtent = pos.z - sizeBuffer;
        }
    }

    //sizes the matrix and adjusts sound volumes to the ship's size
    public void calculateCollisionMatrix() 
    {
        // Example: backExtent -5 and frontExtent 15 give length 20 and an offset of 5 along z.
        length = Mathf.RoundToInt(frontExtent - backExtent);
        width = Mathf.RoundToInt(rightExtent - leftExtent);
        height = Mathf.RoundToInt(topExtent - bottomExtent);
        size = new Vector3(width, height, length);
        colMatrixOffset = new Vector3(-leftExtent, -bottomExtent, -backExtent);
    
        // The extra cell lets indices run from 0 to width, height and length inclusive, so a point
        // at the far edge still fits.
        colMatrix = new int[width + 1, height + 1, length + 1];//we add one for safety's sake

        //sound props.
        shipManager sm = GetComponent<shipManager>();
        sm.creek.minDistance = size.magnitude / 3;
        sm.creek.maxDistance = size.magnitude / 2;
        // Mathf.Max returns an int here, so the division by 2 truncates: a largest side of 21
        // gives bounds 10.
        float bounds = Mathf.Max(length, Mathf.Max(width, height)) / 2;
        sm.engineHuff.minDistance = bounds;
        sm.engineHuff.maxDistance = bounds + 100;
        sm.propSpin.minDistance = bounds;
        sm.propSpin.maxDistance = bounds + 100;
 
        // Spatial blend stays 0 out to 0.9 of bounds and reaches 1 at 1.1 of bounds. With bounds
        // 10 that is 0 up to 9 and 1 from 11 to 110, so sounds near the hull play flat and only
        // become 3D outside it.
        AnimationCurve curve = new AnimationCurve();
        curve.keys = new Keyframe[] { new Keyframe(0, 0), new Keyframe(bounds - (0.1f * bounds), 0), new Keyframe(bounds + (0.1f * bounds), 1), new Keyframe(100 + bounds, 1) };
        foreach (WeaponAudio wa in sm.WeaponAudios)
        {
            foreach (AudioSource audio in wa.audios)
            {
                audio.minDistance = bounds;
                audio.maxDistance = bounds + 100;
               
                audio.SetCustomCurve(AudioSourceCurveType.SpatialBlend, curve);
            }
        }
        sm.engineHuff.SetCustomCurve(AudioSourceCurveType.SpatialBlend, curve);
        sm.propSpin.SetCustomCurve(AudioSourceCurveType.SpatialBlend, curve);

        //position the blip for teammates!
        blip.transform.localPosition = Vector3.up * height * 0.6f; 
        // This comes last, so anything waiting on MarkDone sees the final sizes and audio
        // settings.
        sm.MarkDone();//done, load that bASH BROTHERS!
    }

    //an example of where the spatial matrix helps us. we can get the point in the spatial matrix from a collider point on another ship, and
    //then see what part it corresponds to on the model extends in this ship.
    public GameObject getPartFromPoint(int[] point)
    {
        // The point must lie inside the matrix or the lookup throws. A cell value of 0 counts as
        // empty, so parts[0] is never returned from here.
        int index = colMatrix[point[0], point[1], point[2]];
        print(index);
        if (index > 0)
        {
            return parts[index].gameObject;
        }
        return null;
    }
}
