// Stand-in for the Standard Assets image effect SunShafts (the engine is not available here): it keeps the sun transform the game gives it; no image effect is drawn.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class SunShafts : MonoBehaviour
    {
        public Transform sunTransform;
    }
}
