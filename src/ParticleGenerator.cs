/*
 * Builds a 4x4 particle sprite sheet from a noise texture and saves it as a PNG. FillWithNoise
 * fills StartTex and records its width in size, which FilterTexture and CopyToSheet both depend
 * on, so it must run before Generate. Generate copies StartTex into a temporary texture sixteen
 * times, vignettes and thresholds each copy at a cutToBlack taken from decayCurve, places it in
 * TargetSheet, then rotates the sheet and writes it to disk. The field c is reused as scratch
 * pixel storage by every method.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.IO;

public class ParticleGenerator : MonoBehaviour {

    public Texture2D TargetSheet;


    public Texture2D StartTex;

    public MeshRenderer r;

    public AnimationCurve vignetteCurve;

    public AnimationCurve decayCurve;

    public string SheetName;

    Color[] c;

    int size;

    public float noiseScale;

    public float off;

    [Range(0,1)]
    public float cutToBlack;

	public void FillWithNoise () {
        // The texture is treated as square; only the width is read.
        size = StartTex.width;
        StartTex.filterMode = FilterMode.Trilinear;
        StartTex.wrapMode = TextureWrapMode.Clamp;
        c = new Color[size * size];
        int index = 0;
        for (int i = 0; i < size; i++) {
            for (int j = 0; j < size; j++) {
                index = i * size + j;
                c[index] = Color.white * Mathf.PerlinNoise((float) i / size * noiseScale, (float) j / size * noiseScale);
                c[index].a = 1;
            }
        }

        for (int i = 0; i < size; i++) {
            for (int j = 0; j < size; j++) {
                index = i * size + j;
                // The second noise layer is shifted by off and multiplied in, so a pixel is bright
                // only where both layers are bright.
                c[index] *= Mathf.PerlinNoise((float)i / size * noiseScale + off, (float)j / size * noiseScale + off);
                c[index].a = 1;
            }
        }
        StartTex.SetPixels(c);
        StartTex.wrapMode = TextureWrapMode.Clamp;
        StartTex.Apply();
        r.sharedMaterial.SetTexture("_MainTex", StartTex);
    }

    public void FilterTexture(Texture2D tex) {
        c = tex.GetPixels();
        float dist;
        for (int i = 0; i < c.Length; i++) {
            // Distance from the centre, scaled by size times about the square root of two; for
            // size 64, the corner pixel at index 0 sits at (-32,-32), magnitude 45.25, giving
            // about 0.50.
            dist = (new Vector2(i % size - size / 2, i / size - size / 2)).magnitude / (size * 1.41f);
            c[i] = Color.Lerp(c[i], Color.black, vignetteCurve.Evaluate(dist));
            // Mathf.Sign of (r - cutToBlack) yields 1 when r is at or above the threshold, making
            // the pixel white, and -1 otherwise, which Lerp clamps to 0 and so black.
            c[i] = Color.Lerp(Color.black, Color.white, Mathf.Sign((cutToBlack - c[i].r) * -1));
            c[i].a = c[i].r;
            c[i].r = 1;
            c[i].g = 1;
            c[i].b = 1;
        }
        tex.SetPixels(c);
        tex.Apply();
    }

    public void WhiteToTrans(Texture2D tex) {
        c = tex.GetPixels();
        for (int i = 0; i < c.Length; i++) {
            // Brightness is inverted into alpha, so white becomes transparent; the file path
            // matches the one Generate writes, so either call overwrites the other's output.
            c[i].a = 1 - c[i].r;
            c[i].r = 1;
            c[i].g = 1;
            c[i].b = 1;
        }
        tex.SetPixels(c);
        tex.Apply();

        byte[] startTexData = tex.EncodeToPNG();
        File.WriteAllBytes(Application.dataPath + "/images/" + "Particles/" + SheetName + ".png", startTexData);
    }

    public void CopyToSheet(int x, int y, Texture2D tex) {
        c = tex.GetPixels();
        for (int i = 0; i < c.Length; i++) {
            // Tile (x, y) starts at x*size, y*size, and i/size is used as the column, so each tile
            // is written transposed.
            TargetSheet.SetPixel(i / size + x * size, i % size + y * size, c[i]);
        }
        TargetSheet.Apply();
    }

    public void Generate() {
        Texture2D temp = new Texture2D(StartTex.width, StartTex.height);
        for (int i = 0; i < 16; i++) {
            cutToBlack = decayCurve.Evaluate((float) i / 16);
            temp.SetPixels(StartTex.GetPixels());
            temp.Apply();
            FilterTexture(temp);
            // i/4 picks the tile column and i%4 the row.
            CopyToSheet(i / 4, i % 4, temp);
        }


        //Switch it to do the down right
        c = TargetSheet.GetPixels();

        Color[] dest = new Color[c.Length];
        for (int i = 0; i < c.Length; i++) {
            // Source pixel (i%w, i/w) lands at row w-1-i%w, column i/w, rotating the sheet a
            // quarter turn; width is used for both axes, so the sheet must be square.
            dest[(TargetSheet.width - 1 - i % TargetSheet.width) * TargetSheet.width + i / TargetSheet.width] = c[i];
        }

        TargetSheet.SetPixels(dest);
        TargetSheet.Apply();
        DestroyImmediate(temp);

        byte[] startTexData = TargetSheet.EncodeToPNG();
        File.WriteAllBytes(Application.dataPath + "/images/" + "Particles/" + SheetName + ".png", startTexData);
    }
}
