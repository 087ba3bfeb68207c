/// <summary>
/// Serializable ship snapshots stored as parallel arrays indexed by part, with rotation split into
/// quaternion x, y, z and w components and position into x, y and z.
/// </summary>
[System.Serializable]
public class saveData
{
    public float[] clrr;
    public float[] clrg;
    public float[] clrb;
    public bool[] exists;
    public int[] objID;
    public float[] rotx;
    public float[] roty;
    public float[] rotz;
    public float[] rotw;
    public float[] posx;
    public float[] posy;
    public float[] posz;
    public string[] cubeName;
    public float[] MaxHp;
    public float[] hp;
    public int[] CPU;
    public float[] mass;
    public int[] cost;
    public bool[] isMultiCube;
    public bool[] isCustom;
    public bool[] isPresetMulti;
    /// <summary>
    /// These arrays of lists hold a float list of any length for each element, one array per axis.
    /// </summary>
    public System.Collections.Generic.List<float>[] pBrothersx;
    public System.Collections.Generic.List<float>[] pBrothersy;
    public System.Collections.Generic.List<float>[] pBrothersz;
    public System.Collections.Generic.List<float>[] brothersx;
    public System.Collections.Generic.List<float>[] brothersy;
    public System.Collections.Generic.List<float>[] brothersz;
    /// <summary>
    /// Jagged arrays give each element its own int array of any length.
    /// </summary>
    public System.Int32[][] connections;
    public System.Int32[][] connectionMask;
    public int[] savedWeaponGroups;
    public saveData()
    {
    }
}
/// <summary>
/// Keeps only the IDs, rotation, position and weapon groups; GeneratedNetworkCode serializes
/// exactly these nine fields, in declaration order.
/// </summary>
[System.Serializable]
public class saveData2
{
    public int[] objID;
    public float[] rotx;
    public float[] roty;
    public float[] rotz;
    public float[] rotw;
    public float[] posx;
    public float[] posy;
    public float[] posz;
    public int[] savedWeaponGroups;
    public saveData2()
    {
    }
}
