// Plain stand-in for the Unity engine: not Unity, only what this project's scripts, example and tests call.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Keeps only the names of its blendshapes.
    /// </summary>
    public class Mesh : Object
    {
        readonly List<string> shapeNames = new List<string>();

        public int blendShapeCount
        {
            get { return shapeNames.Count; }
        }

        public string GetBlendShapeName(int shapeIndex)
        {
            return shapeNames[shapeIndex];
        }

        public void AddBlendShapeFrame(string shapeName, float frameWeight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
        {
            shapeNames.Add(shapeName);
        }
    } // End Mesh

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
    } // End Renderer

    /// <summary>
    /// Holds a weight for each blendshape index; nothing is drawn.
    /// </summary>
    public class SkinnedMeshRenderer : Renderer
    {
        readonly Dictionary<int, float> weights = new Dictionary<int, float>();

        public Mesh sharedMesh { get; set; }

        public void SetBlendShapeWeight(int index, float value)
        {
            weights[index] = value;
        }

        public float GetBlendShapeWeight(int index)
        {
            return weights.TryGetValue(index, out float value) ? value : 0f;
        }
    } // End SkinnedMeshRenderer

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public int sortingOrder { get; set; }
    } // End SpriteRenderer

    public class Sprite : Object
    {
    } // End Sprite

    public class Texture2D : Object
    {
    } // End Texture2D

    public static class Resources
    {
        /// <summary>
        /// The file of that name, any extension, under a folder named Resources below the current
        /// directory, as a Texture2D named after it; null when there is none.
        /// </summary>
        public static Object Load(string path)
        {
            string fileName = Path.GetFileName(path);
            foreach (string folder in Directory.EnumerateDirectories(Directory.GetCurrentDirectory(), "Resources", SearchOption.AllDirectories))
            {
                string directory = Path.GetDirectoryName(Path.Combine(folder, path));
                if (Directory.Exists(directory) && Directory.EnumerateFiles(directory, fileName + ".*").Any())
                {
                    Texture2D texture = new Texture2D();
                    texture.name = fileName;
                    return texture;
                }
            }
            return null;
        }
    } // End Resources

    /// <summary>
    /// A gizmo drawn in the frame's OnDrawGizmos pass.
    /// </summary>
    public class GizmoDraw
    {
        public Color color;
        public Vector3 center;
        public Vector3 size;
        public string icon;
    } // End GizmoDraw

    /// <summary>
    /// Records the draws of the last frame in <see cref="draws"/>.
    /// </summary>
    public static class Gizmos
    {
        public static readonly List<GizmoDraw> draws = new List<GizmoDraw>();

        public static Color color { get; set; }

        public static void DrawCube(Vector3 center, Vector3 size)
        {
            draws.Add(new GizmoDraw { color = color, center = center, size = size });
        }

        public static void DrawIcon(Vector3 center, string name, bool allowScaling)
        {
            draws.Add(new GizmoDraw { color = color, center = center, icon = name });
        }
    } // End Gizmos
}
