/*
 * Animates a LineRenderer as a gun-smoke trail: the first point is pinned to this transform and
 * each later point trails its predecessor with clamped spacing and an upward drift. Setting burst
 * flashes full opacity and flare width at the head; each LateUpdate these values pass down the
 * line through an 8-key alpha gradient and a width curve with one key per point, while the head
 * fades and narrows back.
 */
using UnityEngine;

public class gunSmokeHandler : MonoBehaviour
{
    private LineRenderer rend;
    [SerializeField]
    private Gradient colors;
    private Vector3[] points;

    [SerializeField]
    private int resolution = 8;
    [SerializeField]
    private float rigidness = 0.5f;
    [SerializeField]
    private float colorFade = 0.5f;
    [SerializeField]
    private float colorCatchup = 0.5f;
    [SerializeField]
    private float baseWidth = 0.5f;
    [SerializeField]
    private float flareWidth = 0.5f;
    [SerializeField]
    private float flareDecay = 0.5f;
    [SerializeField]
    private float maxLength = 0.5f;
    [SerializeField]
    private float gravity = 0.05f;
    [SerializeField]
    private float widthCatchup = 0.5f;

    [SerializeField]
    public bool burst = false;

    private GradientColorKey[] gcKeys;
    private GradientAlphaKey[] gaKeys;

    private Keyframe[] keys;
    
    [SerializeField]
    private AnimationCurve c;

    void Awake()
    {
        rend = GetComponent<LineRenderer>();
        // resolution must be at least 2, since key times divide by resolution - 1.
        rend.positionCount = resolution;
        points = new Vector3[resolution];

        gcKeys = new GradientColorKey[8];
        gaKeys = new GradientAlphaKey[8];
        keys = new Keyframe[resolution];

        for(int i = 0; i < 8; i++)
        {
            // Eight keys spaced evenly from 0 to 1, starting fully transparent.
            gcKeys[i].time = i/7f;
            gcKeys[i].color = Color.white;
            gaKeys[i].time = i/7f;
            gaKeys[i].alpha = 0;
        }
        for(int i = 0; i < resolution; i++)
        {
            keys[i].time = (float)i/(resolution-1);
        }
        rend.SetPositions(points);
        colors.SetKeys(gcKeys, gaKeys);
        rend.colorGradient = colors;
    }

    // Update is called once per frame
    void LateUpdate()
    {   
        if(burst)
        {
            burst = false;

            //set the burst values
            gaKeys[0].alpha = 1;
            keys[0].value = flareWidth;
            for(int i = 0; i < resolution; i++)
            {
                // A burst lays the points out in a vertical column above the muzzle.
                points[i] = transform.position + Vector3.up * gravity * i * 20;
            }
        }

        //set the first point
        points[0] = transform.position;

        //setting the rest of the points
        Vector3 vec;
        float index;
        for(int i = 1; i < resolution; i++)
        {
            index = (float)i/resolution;
            vec = points[i] - points[i-1];
            vec = Vector3.ClampMagnitude(vec, maxLength);
            // Each point keeps a rigidness share of its clamped gap to the previous one and rises
            // by gravity each frame. Example: gap 2, maxLength 0.5 and rigidness 0.5 give an
            // offset of 0.25 plus 0.05 up.
            points[i] = points[i-1] + vec * rigidness + Vector3.up * gravity;
        }

        //recalcing colors
        for(int i = 7; i > -1; i--)
        {

            index = (7-i)/7f;
            if(i > 0)
            {
                // Walking from tail to head lets each key blend with its neighbor's old value;
                // Clamp01(index × 3) zeroes key 7 and dims key 6 to about 0.43.
                gaKeys[i].alpha = Mathf.Lerp(gaKeys[i].alpha, gaKeys[i-1].alpha, colorCatchup) * Mathf.Clamp01(index*3);
            }
            else
            {
                // The head's alpha drops by colorFade per second.
                gaKeys[0].alpha = Mathf.Clamp01(gaKeys[0].alpha - Time.deltaTime*colorFade);
            }
        }

        for(int i = resolution - 1; i > -1; i--)
        {
            index = (float)(resolution - i)/resolution;
            if(i > 0)
            {
                // Width spreads down the line at widthCatchup per second while the head eases back
                // to baseWidth.
                keys[i].value = Mathf.Lerp(keys[i].value, keys[i-1].value, widthCatchup * Time.deltaTime);
            }
            else
            {
                keys[0].value = Mathf.Lerp(keys[0].value, baseWidth, flareDecay * Time.deltaTime);
            }
        }

        c.keys = keys;
        rend.widthCurve = c;

        rend.SetPositions(points);
        colors.SetKeys(gcKeys, gaKeys);
        
        rend.colorGradient = colors;
    }
}
