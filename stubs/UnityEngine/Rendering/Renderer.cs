// Stand-in for the engine's renderers (UnityEngine.Renderer, SpriteRenderer, SpriteMask,
// MeshRenderer, MeshFilter, Mesh, SortingLayer): what would be drawn is held as values (sprite,
// colour, flip, material, sorting); nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Renderer : Component
    {
        public bool enabled = true;
        [SerializeField] private Material _sharedMaterial;
        public int sortingOrder;
        [SerializeField] private string _sortingLayerName = "Default";
        [NonSerialized] private bool _ownMaterial;

        /// <summary>This renderer's own copy of its material, made on first use as the engine does.</summary>
        public Material material
        {
            get
            {
                if (!_ownMaterial && _sharedMaterial != null)
                {
                    _sharedMaterial = new Material(_sharedMaterial) { name = _sharedMaterial.name + " (Instance)" };
                    _ownMaterial = true;
                }
                return _sharedMaterial;
            }
            set
            {
                _sharedMaterial = value;
                _ownMaterial = false;
            }
        }

        public string sortingLayerName
        {
            get { return _sortingLayerName; }
            set { _sortingLayerName = value; }
        }

        public int sortingLayerID
        {
            get { return SortingLayer.NameToID(_sortingLayerName); }
            set { _sortingLayerName = SortingLayer.IDToName(value); }
        }

        /// <summary>World-space box of what is drawn; a renderer with no shape has an empty box at its position.</summary>
        public virtual Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.zero); }
        }

        /// <summary>A sprite's box placed by a transform: its centre moved, rotated and scaled, the size scaled.</summary>
        internal static Bounds SpriteBounds(Sprite sprite, Transform t, bool flipX)
        {
            if (sprite == null) return new Bounds(t.position, Vector3.zero);
            Bounds local = sprite.bounds;
            Vector3 scale = t.lossyScale;
            Vector3 c = local.center;
            if (flipX) c.x = -c.x;
            Vector3 center = t.position + t.rotation * Vector3.Scale(c, scale);
            Vector3 size = local.size;
            return new Bounds(center, new Vector3(Mathf.Abs(size.x * scale.x), Mathf.Abs(size.y * scale.y), 0f));
        }
    }

    public partial class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX;

        public override Bounds bounds
        {
            get { return SpriteBounds(sprite, transform, flipX); }
        }
    }

    public partial class SpriteMask : Renderer
    {
        public Sprite sprite;

        public override Bounds bounds
        {
            get { return SpriteBounds(sprite, transform, false); }
        }
    }

    public partial class MeshRenderer : Renderer
    {
        public override Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                Mesh mesh = filter != null ? filter.SharedMesh : null;
                if (mesh == null || mesh.vertices.Length == 0) return base.bounds;
                Vector3 min = Vector3.positiveInfinity;
                Vector3 max = Vector3.negativeInfinity;
                foreach (Vector3 v in mesh.vertices)
                {
                    Vector3 w = transform.TransformPoint(v);
                    min = Vector3.Min(min, w);
                    max = Vector3.Max(max, w);
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }
    }

    public partial class MeshFilter : Component
    {
        [SerializeField] private Mesh _sharedMesh;
        [NonSerialized] private bool _ownMesh;

        internal Mesh SharedMesh
        {
            get { return _sharedMesh; }
        }

        /// <summary>This object's own copy of its mesh, made on first use as the engine does.</summary>
        public Mesh mesh
        {
            get
            {
                if (!_ownMesh && _sharedMesh != null)
                {
                    _sharedMesh = new Mesh { name = _sharedMesh.name + " Instance", vertices = (Vector3[])_sharedMesh.vertices.Clone() };
                    _ownMesh = true;
                }
                return _sharedMesh;
            }
            set
            {
                _sharedMesh = value;
                _ownMesh = false;
            }
        }
    }

    public partial class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
    }

    /// <summary>The project's sorting layers: each name gets a lasting id on first use ("Default" is 0).</summary>
    public partial struct SortingLayer
    {
        private static readonly List<string> _names = new List<string> { "Default" };

        public static int NameToID(string name)
        {
            int index = _names.IndexOf(name);
            if (index < 0)
            {
                _names.Add(name);
                index = _names.Count - 1;
            }
            return index;
        }

        internal static string IDToName(int id)
        {
            return id >= 0 && id < _names.Count ? _names[id] : "Default";
        }
    }
}
