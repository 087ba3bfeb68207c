/*
 * Serializable per-part stats; the cannons check hp against 30% of maxHp, and gatling hits
 * subtract damageReduction.
 */
using System;
using UnityEngine;

[Serializable]
public class partProps
{
    public string cubeName;
    public float maxHp;
    public float mass;
    public float damageReduction;
    public int thrust;
    public Vector3 thrustOff;
    public Vector3 COMOff;
    public int pressure;
    public int pressureDraw;
    public int type;
    public int[] neighbors;
    public GameObject prefab;
}
