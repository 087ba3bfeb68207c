/*
 * Runs the assetTools scene and checks what its tools produce: a picture for each catalog part, a
 * smoke particle sheet, and a cliff mesh registered with the terrain.
 */
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ToolsTests : HostTest
    {
        [Fact]
        public void T1_AssetToolsWritePicturesParticleSheetAndCliff()
        {
            Run("scene assetTools", "frames 60");
            string images = Path.Combine(DataPath, "Assets", "images");
            foreach (var part in Catalog.Parts())
                Assert.True(File.Exists(Path.Combine(images, "parts", part.GetComponent<cubeProps>().cubeName + ".png")), part.name);

            // The sheet is filled with noise before Generate writes it.
            Run("call ParticleGenerator ParticleGenerator FillWithNoise", "call ParticleGenerator ParticleGenerator Generate");
            byte[] sheet = File.ReadAllBytes(Path.Combine(images, "Particles", "smoke.png"));
            // The first four bytes must be the PNG signature.
            Assert.Equal(new byte[] { 137, 80, 78, 71 }, sheet.Take(4).ToArray());

            // Mold builds the cliff mesh and Register adds it to the terrain's LayerCake Cliffs
            // list, which is what the asserts below check.
            Run("call Cliff AutoCliff Mold", "call Cliff AutoCliff Register");
            var cliff = Shell.Find("Terrain/Cliffs/Cliff");
            Assert.NotNull(cliff);
            Assert.Equal(8, cliff.GetComponent<MeshFilter>().mesh.vertexCount);
            Assert.NotNull(cliff.GetComponent<MeshCollider>());
            Assert.Contains(cliff, Shell.Find("Terrain").GetComponent<LayerCake>().Cliffs);
        }
    }
}
