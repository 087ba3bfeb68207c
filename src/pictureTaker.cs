/*
 * Renders a thumbnail for each prefab in parts: a coroutine spawns the part at the origin, sizes
 * it, fits a bounds box around its renderers, moves the camera to the box centre plus camOffset,
 * waits for the frame to finish, then reads a square of the screen into a PNG under
 * Application.dataPath/images/parts.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class pictureTaker : MonoBehaviour {
    Camera cam;
    public Vector3 camOffset;

    public GameObject[] parts;
    int partsToShoot;
    public int imageSize;
    // Use this for initialization
    void Start () {
        cam = gameObject.GetComponent<Camera>();
        partsToShoot = parts.Length;
        StartCoroutine(takePictures());
	}
    IEnumerator takePictures()
    {
        yield return new WaitForEndOfFrame();
        for (int i = 0; i < partsToShoot; i++)
        {
            GameObject tmp = Instantiate(parts[i], Vector3.zero, parts[i].transform.rotation);
            if (tmp.GetComponent<cubeProps>() != null)
            {
                // Parts with cubeProps are scaled by handScale × 5, so a handScale of 0.2 gives
                // scale 1; all others are treated as tools, with toolID 1 or 4 scaled to 0.7 and
                // the rest to 7.
                float partScale = tmp.GetComponent<cubeProps>().handScale * 5;
                tmp.transform.localScale = new Vector3(partScale, partScale, partScale);
            }
            else if(tmp.GetComponent<toolBase>().toolID == 1 || tmp.GetComponent<toolBase>().toolID == 4)
            {
                tmp.transform.localScale = 0.7f * Vector3.one;
            }
            else
            {
                tmp.transform.localScale = 7f * Vector3.one;
            }
            // A default Bounds is a zero-size box at the origin, so without a root renderer the
            // box still includes the origin, where the part was spawned.
            Bounds bounds = new Bounds(); //bounding box of this object
            if (tmp.GetComponent<Renderer>() != null)
            {
                bounds = tmp.GetComponent<Renderer>().bounds;
            }
            Renderer[] childRenderers = tmp.GetComponentsInChildren<Renderer>(); //bouding box of object parts
            for (int j=0;j < childRenderers.Length;j++)
            {
                Renderer childRenderer = childRenderers[j];
                bounds.Encapsulate(childRenderer.bounds);
            }
            cam.transform.position = bounds.center + camOffset;
            // Waiting for the end of the frame lets the camera render at its new position before
            // the pixels are read.
            yield return new WaitForEndOfFrame();
            Texture2D tex = new Texture2D(imageSize, imageSize, TextureFormat.RGB24,false);
            // The read rectangle is a cam.pixelHeight square starting at the bottom-left of the
            // screen.
            tex.ReadPixels(new Rect(0, 0, cam.pixelHeight, cam.pixelHeight), 0, 0);
            tex.Apply();
            byte[] bytes = tex.EncodeToPNG();
            Destroy(tex);
            if (tmp.GetComponent<cubeProps>() != null) {
                File.WriteAllBytes(Application.dataPath + "/images/parts/" + tmp.GetComponent<cubeProps>().cubeName + ".png", bytes);
            }
            else
            {
                File.WriteAllBytes(Application.dataPath + "/images/parts/" + "Part-" + i.ToString() + ".png", bytes);
            }
            Destroy(tmp);
            yield return new WaitForEndOfFrame();
        }
        print("done");
    }
    void takePicture(GameObject newPart)
    {

    }
}
