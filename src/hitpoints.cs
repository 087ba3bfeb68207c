/*
 * Keeps per-cube undo snapshots and logs each change in garage's static undo lists. A live cube
 * owns a list of inactive clones in backup, with backupCt indexing the current one; clones are
 * flagged isBackup, which keeps them from resetting backupCt and from destroying snapshots in
 * OnDestroy.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class hitpoints : MonoBehaviour {
    public GameObject garageFunctions;

    public int ObjID;

    public int wave;
    public List<Vector3> cardinal = new List<Vector3>();
    public int[] cardinalMask;

    public bool isBackup;

    public int backupCt;

    public List<GameObject> backup = new List<GameObject>();

    public bool inMaj;

    void Awake() {
        loadPresets();
    }

    private void loadPresets() {

    }

    // Use this for initialization
    void Start() {
        
        if (!isBackup) {
            // A live cube starts with no current snapshot, so its first reason-2 backup lands at
            // index 0.
            backupCt = -1;
        }
    }

    //Creates/adds to undo stack
    //Reason: 0 - Initial instantiation
    //        1 - Deletion
    //        2 - Something new occurs to the cube
    public void createBackup(int reason) {
        //Clearout backups beyond here
        if (reason == 2) {
            // A new change after undoing discards every snapshot past backupCt; with five
            // snapshots and backupCt 2, indices 3 and 4 are destroyed and removed.
            if ((backupCt + 1) < backup.Count()) {
                for (int i = backupCt + 1; i < backup.Count(); i++) {
                    Destroy(backup[i]);
                }
                backup.RemoveRange((backupCt + 1), (backup.Count() - backupCt - 1));
            }

            backupCt++;
            backup.Add(Instantiate(this.gameObject));
            backup[backupCt].GetComponent<hitpoints>().isBackup = true;

            // The three-argument Color constructor sets alpha to 1, so the clone keeps its RGB
            // with full opacity.
            backup[backupCt].GetComponent<Renderer>().material.color = new Color (backup[backupCt].GetComponent<Renderer>().material.color.r,
                                                                                   backup[backupCt].GetComponent<Renderer>().material.color.g,
                                                                                   backup[backupCt].GetComponent<Renderer>().material.color.b);
            backup[backupCt].SetActive(false);
        }

        // Every reason, including 0 and 1, is appended to both shared lists together.
        garage.undoCubes.Add(this.gameObject);
        garage.undoReason.Add(reason);

        int count = garage.undoCubes.Count();
        // Past 100 entries, items near the front of both lists are removed, and a removed object
        // is destroyed only if inactive, so live cubes stay in the scene.
        if (count > 100) {
            for (int i = 0; i < (count - 100); i++) {

                if (garage.undoCubes[i] != null && !garage.undoCubes[i].activeSelf) {
                    Destroy(garage.undoCubes[i]);
                }
          
                garage.undoCubes.RemoveAt(i);
                garage.undoReason.RemoveAt(i);
            }
        }
    }

    void OnDestroy() {  
        // Only a live cube destroys its snapshots, so destroying a clone does not cascade.
        if (!isBackup) {
            foreach (GameObject b in backup) {
                Destroy(b);
            }
        }
    }
}
