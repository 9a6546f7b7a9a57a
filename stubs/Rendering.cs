// Stand-in for the Unity engine: only the members the game calls (rendering, effects, animation).
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class Texture : Object
    {
    }

    public class PhysicMaterial : Object
    {
    }

    public class Material : Object
    {
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
    }

    public class Renderer : Component
    {
        private Material ownMaterial;

        public bool enabled { get; set; } = true;
        public Material material => ownMaterial ??= new Material();

        internal override Component CloneComponent()
        {
            var copy = (Renderer)base.CloneComponent();
            copy.ownMaterial = (Material)ownMaterial?.CloneObject();
            return copy;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] positions = new Vector3[2];

        public void SetPosition(int index, Vector3 position) => positions[index] = position;

        internal override Component CloneComponent()
        {
            var copy = (LineRenderer)base.CloneComponent();
            copy.positions = (Vector3[])positions.Clone();
            return copy;
        }
    }

    public class LensFlare : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float brightness { get; set; } = 1;
    }

    public class ParticleSystem : Component
    {
        public float startSpeed { get; set; } = 5;
    }

    public struct AnimatorStateInfo
    {
        public int nameHash { get; internal set; }
    }

    public struct AnimatorTransitionInfo
    {
        public int userNameHash { get; internal set; }
    }

    /// <summary>
    /// No state machine runs in this stub, unlike Unity. Parameters are only stored. The current
    /// state and any transition are read back from integer parameters matched against the names
    /// given in Configure.
    /// </summary>
    public class Animator : Behaviour
    {
        private Dictionary<string, int> ints = new Dictionary<string, int>();
        private Dictionary<string, float> floats = new Dictionary<string, float>();
        private Dictionary<string, bool> bools = new Dictionary<string, bool>();
        private Dictionary<int, float> layerWeights = new Dictionary<int, float>();
        private List<KeyValuePair<string, int>> states = new List<KeyValuePair<string, int>>();
        private List<string> transitions = new List<string>();

        /// <summary>
        /// The hash comes from this stub's own loop, so its values need not equal Unity's.
        /// </summary>
        public static int StringToHash(string name)
        {
            uint hash = 2166136261;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                hash = unchecked((hash ^ b) * 16777619);
            }
            return unchecked((int)hash);
        }

        public void SetInteger(string name, int value) => ints[name] = value;
        public int GetInteger(string name) => ints.TryGetValue(name, out int v) ? v : 0;
        public void SetFloat(string name, float value) => floats[name] = value;
        public void SetBool(string name, bool value) => bools[name] = value;
        public void SetLayerWeight(int layer, float weight) => layerWeights[layer] = weight;
        public float GetLayerWeight(int layer) => layerWeights.TryGetValue(layer, out float w) ? w : layer == 0 ? 1 : 0;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer)
        {
            int state = GetInteger("state");
            string current = states.FirstOrDefault(s => s.Value == state).Key ?? states.FirstOrDefault().Key;
            return new AnimatorStateInfo { nameHash = current is null ? 0 : StringToHash(current) };
        }

        public bool IsInTransition(int layer) => transitions.Any(t => GetInteger(t) != 0);

        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layer)
        {
            string active = transitions.FirstOrDefault(t => GetInteger(t) != 0);
            return new AnimatorTransitionInfo { userNameHash = active is null ? 0 : StringToHash(active) };
        }

        internal override void Configure(string[] args)
        {
            foreach (string arg in args)
            {
                int eq = arg.IndexOf('=');
                if (arg.StartsWith('~'))
                {
                    transitions.Add(arg.Substring(1));
                }
                else if (eq > 0)
                {
                    states.Add(new KeyValuePair<string, int>(arg.Substring(0, eq), int.Parse(arg.Substring(eq + 1), CultureInfo.InvariantCulture)));
                }
            }
        }

        internal override Component CloneComponent()
        {
            var copy = (Animator)base.CloneComponent();
            copy.ints = new Dictionary<string, int>(ints);
            copy.floats = new Dictionary<string, float>(floats);
            copy.bools = new Dictionary<string, bool>(bools);
            copy.layerWeights = new Dictionary<int, float>(layerWeights);
            return copy;
        }
    }
}
