// The asset tools' scene: the editor-side tools laid out as in the project (part pictures, the particle
// sheet, the cliff mesh). Loading it runs pictureTaker, as playing its scene in the editor does; the
// others run by `call`, as their editor buttons do. Their output goes under Application.dataPath/images.
using System.IO;
using UnityEngine;
using static Host.Build;

namespace Host
{
    public static class ToolsScene
    {
        public static void Build()
        {
            Directory.CreateDirectory(Path.Combine(Application.dataPath, "images", "parts"));
            Directory.CreateDirectory(Path.Combine(Application.dataPath, "images", "Particles"));

            var cam = Go("PictureCamera", null, typeof(Camera), typeof(pictureTaker));
            var pt = cam.GetComponent<pictureTaker>();
            pt.parts = Catalog.Parts(); pt.imageSize = 64; pt.camOffset = new Vector3(0, 0, -10);

            var pg = Go("ParticleGenerator", null, typeof(MeshRenderer), typeof(ParticleGenerator)).GetComponent<ParticleGenerator>();
            pg.r = pg.GetComponent<MeshRenderer>();
            pg.r.sharedMaterial = Mat("particles", Color.white);
            pg.StartTex = new Texture2D(64, 64); pg.TargetSheet = new Texture2D(256, 256);
            pg.vignetteCurve = AnimationCurve.Linear(0, 0, 1, 1); pg.decayCurve = AnimationCurve.Linear(0, 0.2f, 1, 0.9f);
            pg.SheetName = "smoke"; pg.noiseScale = 4; pg.off = 10;

            var terrain = Go("Terrain", null, typeof(LayerCake));
            terrain.tag = "terrain";
            terrain.GetComponent<LayerCake>().cliffContainer = Go("Cliffs", terrain.transform).transform;
            var cliff = Go("Cliff", null, new Vector3(100, 0, 50), typeof(MeshFilter), typeof(AutoCliff)).GetComponent<AutoCliff>();
            cliff.mf = cliff.GetComponent<MeshFilter>();
            var start = Catalog.Cube();
            start.subMeshCount = 2;
            start.SetTriangles(new[] { 0, 2, 1, 1, 2, 3 }, 0);
            start.SetTriangles(new[] { 4, 5, 6, 5, 7, 6 }, 1);
            cliff.startMesh = start;
        }
    }
}
