/*
 * Tracks whether a ship's hull stays connected when parts are removed, and applies damage visuals
 * and effects. reconcileOrphans and reconcileManyOrphans mark the removed parts dead, flood-fill
 * each region reachable from their live neighbors with generateChunk, and pass the regions to
 * paintSmallerChunks, which keeps the largest and returns the rest plus the removed parts as
 * destroyed. The alive flag doubles as the visited mark during the fill, so each step restores it
 * afterwards. Other helpers kill parts, apply balloon and engine side effects, shade materials by
 * remaining HP and convert between parts and part numbers.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using System;

public class damageManager
{
    /*
    RECONCILE ORPHANS: when a cube is destroyed, figure out if it separates the hull.
    get the smallest hollow.
    mark the rest of non air cubes as dead
    destroy them 
    if there's more than two things left in neighbors, we cool

    */

    public static List<shipPart> findNeighborsInBattle(shipPart part, bool mod)
    {
        // Neighbors are indices into the parent's shipProps.parts; only live ones are returned.
        List<shipPart> neighbors = new List<shipPart>();

        // Marking the part dead during the scan keeps it out of its own result.
        part.alive = false;

        shipProps sProps = part.transform.parent.gameObject.GetComponent<shipProps>();
        foreach(int pNum in part.props.neighbors)
        {
            if(sProps.parts[pNum].alive)
            {
                neighbors.Add(sProps.parts[pNum]);
            }

            // With mod true each neighbor is marked dead, which the flood fill uses as its visited
            // mark, and the part itself stays dead.
            if(mod)
            {
                sProps.parts[pNum].alive = false;
            }
        }

        // With mod false the part ends alive, whatever its state before.
        if(!mod)
        {
            part.alive = true;
        }

        return neighbors;
    }

    public static List<shipPart> reconcileOrphans(shipPart removeCube)
    {
        List<shipPart> destroyedParts = new List<shipPart>();
        
        List<HashSet<shipPart>> chunks = new List<HashSet<shipPart>>();

        // Collected before removeCube is marked dead on the next line, which keeps every fill from
        // passing through it.
        List<shipPart> neighborCubes = findNeighborsInBattle(removeCube, false);
        removeCube.alive = false;
        bool initialAdd = true;
        
        //find chunks
        foreach(shipPart neighbor in neighborCubes)
        {
            // Each neighbor not already inside an earlier chunk starts a new fill, so neighbors
            // connected around removeCube share one chunk. Example: a cut leaving 40 parts and 5
            // parts yields two chunks, and the 5 are destroyed.
            if(initialAdd)
            {
                chunks.Add(generateChunk(neighbor));
                initialAdd = false;
            }
            else
            {
                bool okAdd = true;
                foreach(HashSet<shipPart> otherVoids in chunks)
                {
                    if(otherVoids.Contains(neighbor))
                    {
                        okAdd = false;
                        break;
                    }
                }
                if(okAdd)
                {
                    chunks.Add(generateChunk(neighbor));
                }
            }
        }


        // generateChunk leaves visited parts dead; this restores the neighbors and removeCube.
        foreach(shipPart part in neighborCubes)
        {
            part.alive = true;
        }
        removeCube.alive = true;

        destroyedParts = paintSmallerChunks(chunks);


        // If exactly two chunks share any part, the hull counts as connected and only removeCube
        // is returned.
        if(chunks.Count == 2 && chunks[0].Overlaps(chunks[1]))
        {
            destroyedParts = new List<shipPart>();
            Debug.Log("overlap");
        }
        //add removed cube at the end
        destroyedParts.Add(removeCube);
        return destroyedParts;
    }

    //same as reconcileOrphans but for combining ships
    public static List<shipPart> reconcileManyOrphans(List<shipPart> removeCubes)
    {
        // Same flow for a set of removed parts; there is no overlap check.
        List<shipPart> destroyedParts = new List<shipPart>();
        
        List<HashSet<shipPart>> chunks = new List<HashSet<shipPart>>();
        HashSet<shipPart> allBoundaryCubes = new HashSet<shipPart>();

        //generate all neighbors
        foreach(shipPart part in removeCubes)
        {
            List<shipPart> neighborCubes = findNeighborsInBattle(part, false);
            foreach(shipPart neighbor in neighborCubes)
            {
                // Boundary parts are live neighbors outside the removed set; the HashSet drops
                // duplicates.
                if(!removeCubes.Contains(neighbor))
                {
                    allBoundaryCubes.Add(neighbor);
                }
            }
        }

        //set removed parts
        foreach(shipPart p in removeCubes)
        {
            p.alive = false;
        }

        //gen chunks
        bool initialAdd = true;
        foreach(shipPart neighbor in allBoundaryCubes)
        {
            if(initialAdd)
            {
                chunks.Add(generateChunk(neighbor));
                initialAdd = false;
            }
            else
            {
                bool okAdd = true;
                foreach(HashSet<shipPart> otherVoids in chunks)
                {
                    if(otherVoids.Contains(neighbor))
                    {
                        okAdd = false;
                        break;
                    }
                }
                if(okAdd)
                {
                    chunks.Add(generateChunk(neighbor));
                }
            }
        }

        //set what you did back
        foreach(shipPart part in allBoundaryCubes)
        {
            part.alive = true;
        }
        foreach(shipPart p in removeCubes)
        {
            p.alive = true;
        }

        destroyedParts = paintSmallerChunks(chunks);
        
        destroyedParts.AddRange(removeCubes);

        return destroyedParts;
    }

    //given a set of chunks, get the one that is the biggest, kill the smaller chunks
    public static List<shipPart> paintSmallerChunks(List<HashSet<shipPart>> chunks)
    {
        // Empty input leaves ind at -1, so nothing is destroyed.
        List<shipPart> destroyedParts = new List<shipPart>();

        int max = 0;
        int ind = -1;
        
        int i = 0;
        foreach(HashSet<shipPart> chunk in chunks)
        {
            // Because of >=, ties go to the later chunk. Example: sizes 5, 12, 12 keep the third
            // chunk and return 17 parts.
            if(chunk.Count >= max)
            {
                max = chunk.Count;
                ind = i;
            }
            i ++;
        }

        i = 0;
        foreach(HashSet<shipPart> chunk in chunks)
        {
            if(i != ind)
            {
                destroyedParts.AddRange(chunk);
            }
            // Every chunk member is set alive again, including the ones returned as destroyed.
            foreach(shipPart p in chunk)
            {
                p.alive = true;
            }
            i++;
        }

        return destroyedParts;
    }

    /// <summary>
    /// Kills each live part, unregisters the ship, deactivates it and destroys it after 3.5
    /// seconds.
    /// </summary>
    public static void destroyShip(GameObject ship)
    {
        foreach(shipPart part in ship.GetComponent<shipProps>().parts)
        {
            if(part.alive)
            {
                instantKillPart(part);
            }
        }
        GMData.GMDataScript.RemoveShip(ship);
        ship.SetActive(false);
        GameObject.Destroy(ship, 3.5f);
    }

    public static void instantKillPart(shipPart part)
    {
        part.disablePart.Invoke();
        part.gameObject.SetActive(false);
        // The previous HP is passed to damageEffects as the damage amount; a part already at 0 HP
        // gets no effects.
        float prevHp = part.hp;
        part.hp = 0;

        if(part.hp != prevHp)
        {
            damageEffects(part, prevHp);
        }
    }
    
    public static void damageEffects(shipPart target, float damage)
    {
        // Effects apply only below half HP or for negative damage; a part with both components
        // only gets the balloon effect.
        if(target.hp/target.props.maxHp < .5f || damage < 0)
        {
            if(target.GetComponent<balloon>() != null)
            {
                target.GetComponent<balloon>().recalcLift(damage);
            }
            else if(target.GetComponent<engine>() != null)
            {
                target.GetComponent<engine>().damageEngine(damage);
            }
        }

        shadePart(target.gameObject);
    }

    public static void shadePart(GameObject target)
    {
        // Remaining HP fraction written to the shader float "_Lightness" on this renderer and on
        // children carrying storeOriginalMats.
        float hpPercent = target.GetComponent<shipPart>().hp/target.GetComponent<shipPart>().props.maxHp;
        string property = "_Lightness";

        MeshRenderer mesh = target.GetComponent<MeshRenderer>();
        if(mesh != null)
        {
            for (int i = 0; i < mesh.materials.Length; i++)
            {
                mesh.materials[i].SetFloat(property,hpPercent);
            }
        }

        storeOriginalMats[] children = target.GetComponentsInChildren<storeOriginalMats>();
        Renderer r;
        foreach(storeOriginalMats som in children)
        {
            r = som.GetComponent<Renderer>();
            if(children != null)
            {
                for (int i = 0; i < r.materials.Length; i++)
                {
                    r.materials[i].SetFloat(property, hpPercent);
                }
            } 
        }        
    }

    //generate a chunk of the hull starting with a cube
    public static HashSet<shipPart> generateChunk(shipPart startCube)
    {
        // Breadth-first fill from startCube over live parts; each round's frontier gathers its
        // live neighbors, marking them dead so none is visited twice.
        HashSet<shipPart> chunk = new HashSet<shipPart>();

        HashSet<shipPart> boundaryCubes = new HashSet<shipPart>();

        //start with one cube
        chunk.Add(startCube);

        //collect all its neighbors
        foreach(shipPart p in findNeighborsInBattle(startCube, true))
        {
            boundaryCubes.Add(p);
        }

        HashSet<shipPart> allBoundaryCubes = new HashSet<shipPart>();
        //make them not work
        foreach(shipPart part in boundaryCubes)
        {
            instateCube(part, -1);

            //add it to chunk
            chunk.Add(part);
        }
        
        int added = 1;
        //so long as there's more to add, keep repeating this proccess
        int escape = 0;
        // Stops when a round adds nothing or after 1000 rounds.
        while(added != 0 && escape < 1000)
        {
            added = 0;
            //collect its neighbors 
            foreach(shipPart part in boundaryCubes)
            {
                foreach(shipPart nNeighbor in findNeighborsInBattle(part, true))
                {
                    allBoundaryCubes.Add(nNeighbor);       
                }
            }

            foreach(shipPart p in allBoundaryCubes)
            {
                chunk.Add(p);
                added ++;
            }
            

            //reset cubes
            boundaryCubes.Clear();
            foreach(shipPart neighbor in allBoundaryCubes)
            {
                instateCube(neighbor, -1);
                boundaryCubes.Add(neighbor);
            }

            allBoundaryCubes.Clear();
        }
        //set it back to being inplace 
        instateCube(startCube, 1);

        // startCube is restored alive; other chunk members stay dead until the caller restores
        // them.
        return chunk;
    }

    //turns cube objects into the price of hull they represent
    public static void instateCube(shipPart cube, int mod)
    {
        // mod 1 sets alive; any other value sets dead.
        if(mod == 1)
        {
            cube.alive = true;
        }
        else
        {
            cube.alive = false;
        }
    }

    /// <summary>
    /// Maps parts to their partNum values.
    /// </summary>
    public static int[] convertToPNums(shipPart[] parts)
    {
        int[] res = new int[parts.Length];
        for(int i = 0; i < parts.Length; i++)
        {
            res[i] = parts[i].partNum;
        }
        return res;
    }

    /// <summary>
    /// Maps numbers back by indexing ship.parts.
    /// </summary>
    public static shipPart[] convertToSP(shipProps ship, int [] pNums)
    {
        shipPart[] res = new shipPart[pNums.Length];
        for(int i = 0; i < pNums.Length; i++)
        {
            res[i] = ship.parts[pNums[i]];
        }
        return res;
    }
}
