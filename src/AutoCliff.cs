/*
 * Rebuilds a cliff mesh from startMesh with top-down UVs taken from world X/Z, and registers the
 * cliff with the LayerCake on the "terrain"-tagged object. Mold removes the old collider and hides
 * the other registered cliffs while it builds the mesh, then adds a new collider and sets every
 * listed cliff active. Register adds the object to the Cliffs list once and parents it under
 * cliffContainer.
 */
using UnityEngine;

public class AutoCliff : MonoBehaviour {
	public MeshFilter mf;
	public Mesh startMesh;  // in local space and unscaled
	public Vector3 uvShift = new Vector3(0,0,0);
	public void Mold () {
		if(GetComponent<MeshCollider>())
			DestroyImmediate(GetComponent<MeshCollider>());
		foreach(GameObject obj in GameObject.FindGameObjectWithTag("terrain").GetComponent<LayerCake>().Cliffs)
			if(obj!=this.gameObject)
				obj.SetActive(false);
		Mesh m = new Mesh();
		Vector3[] verts = startMesh.vertices;
		Vector3[] norms = startMesh.normals;
		Vector2[] uvs = new Vector2[verts.Length];
		Color[] colors = startMesh.colors;
		Vector3 v;
		Vector3 shift = transform.TransformDirection(uvShift);
		for(int i=0;i<verts.Length;i++){
			v = transform.TransformPoint(verts[i]);
			// A 1024-unit square centred on the world origin maps to 0..1, so world x = -512, 0 or
			// 512 gives u = 0, 0.5 or 1.
			uvs[i] = new Vector2((v.x+shift.x+512)*(1f/1024),(v.z+shift.z+512)*(1f/1024));
		}
		m.vertices = verts;
		m.normals = norms;
		m.uv = uvs;
		m.colors = colors;
		m.subMeshCount = startMesh.subMeshCount;
		// Only submeshes 0 and 1 are copied.
		m.SetTriangles(startMesh.GetTriangles(0),0);
		m.SetTriangles(startMesh.GetTriangles(1),1);
		m.RecalculateNormals();
		mf.mesh = m;
		gameObject.AddComponent<MeshCollider>();
		gameObject.isStatic = true;
		foreach(GameObject obj in GameObject.FindGameObjectWithTag("terrain").GetComponent<LayerCake>().Cliffs)
			obj.SetActive(true);
	}
	public void Register () {
		LayerCake lc = GameObject.FindGameObjectWithTag("terrain").GetComponent<LayerCake>();
		if(lc!=null) {
			if(!lc.Cliffs.Contains(gameObject))
				lc.Cliffs.Add(gameObject);
			transform.parent=lc.cliffContainer;
		}else{
			print("lc null");
		}
	}
}
