/*
 * Makes the shelf follow the player's height minus 5, clamped to the range 0 to 45.
 */
using UnityEngine;

public class shelfController : MonoBehaviour {
    public GameObject player;
    Vector3 playerPos;
    Vector3 pos;
    float targetY;
    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
        playerPos = player.transform.position;
        if(playerPos.y - 5 < 0)
        {
            targetY = 0;
        }
        else if (playerPos.y - 5 > 45)
        {
            targetY = 45;
        }
        else
        {
            targetY = playerPos.y - 5;
        }
        // Moves 5 × deltaTime of the remaining gap each frame, easing in: at 60 fps a 20-unit gap
        // closes by about 1.67 units.
        gameObject.transform.Translate(new Vector3(0,5 * Time.deltaTime * (targetY - gameObject.transform.position.y), 0));
    }
}
