using System.Collections.Generic;
using UnityEngine;

public class cubeProps : MonoBehaviour {
    //The point in PartStatistics to to get the corisponding message from the language pack.
    public PartStatistics ps;
    public string cubeName;

    //Maximum health points. Fires when 0
    public float maxHp;

    //Mass of the peice. Reads mass per cube, scales to volume
    public float mass;

    public float damageReduction;

    public int firepower;

    public int pressure;

    public int pressureDraw;

    public BuildPart.DrawType drawType;

    public BuildPart.partTypes[] partType;

    public bool isBalloon;

    public int rotCor;

    public float handScale;

    public Vector3 COMOffset;

    public int type;

    public int thrust;

    public int ttType;

    public bool isMulti;

    public List<Vector3> brothers;

    public bool isCustom;

    public GameObject battlePF;

    public bool undeleteable;

    public bool groupable;

    public int groupNum;

    public bool markForDelete;

    public Sprite invImg;

    public BuildPart.PartCategories[] sortCatagories;

    public string sortName;

    public bool mustBeUpright;

    // Use this for initialization
    void Start() {
        // The object takes the part's cubeName, replacing the clone name Instantiate gives it.
        gameObject.name = cubeName;
    }

    // Update is called once per frame
    void Update() {
        // Deletion is deferred: while markForDelete stays set, deleteFun is called again every
        // frame, so clear it once the part is handled.
        if (markForDelete == true) {
            garage.garageObj.GetComponent<garage>().primaryScript.GetComponent<focus>().deleteFun(this.gameObject);
        }
    }
}
