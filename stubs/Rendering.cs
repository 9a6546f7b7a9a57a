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

        public Material material
        {
            get => ownMaterial ??= new Material();
            set => ownMaterial = value;
        }

        public Material sharedMaterial
        {
            get => material;
            set => material = value;
        }

        internal override Component CloneComponent()
        {
            var copy = (Renderer)base.CloneComponent();
            copy.ownMaterial = ownMaterial is null ? null : (Material)ownMaterial.CloneObject();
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

        public Vector3 GetPosition(int index) => positions[index];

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
        private readonly int hash;

        internal AnimatorStateInfo(int hash)
        {
            this.hash = hash;
        }

        public int nameHash => hash;
        public int fullPathHash => hash;

        public bool IsName(string name) => Animator.StringToHash(name) == hash;
    }

    public struct AnimatorTransitionInfo
    {
        private readonly int hash;

        internal AnimatorTransitionInfo(int hash)
        {
            this.hash = hash;
        }

        public int userNameHash => hash;
        public int nameHash => hash;
    }

    public class Animator : Behaviour
    {
        private Dictionary<string, int> ints = new Dictionary<string, int>();
        private Dictionary<string, float> floats = new Dictionary<string, float>();
        private Dictionary<string, bool> bools = new Dictionary<string, bool>();
        private Dictionary<int, float> layerWeights = new Dictionary<int, float>();
        private List<KeyValuePair<string, int>> states = new List<KeyValuePair<string, int>>();
        private List<string> transitions = new List<string>();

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
        public float GetFloat(string name) => floats.TryGetValue(name, out float v) ? v : 0;
        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out bool v) && v;
        public void SetTrigger(string name) => bools[name] = true;
        public void SetLayerWeight(int layer, float weight) => layerWeights[layer] = weight;
        public float GetLayerWeight(int layer) => layerWeights.TryGetValue(layer, out float w) ? w : layer == 0 ? 1 : 0;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer)
        {
            if (states.Count == 0)
            {
                return new AnimatorStateInfo(0);
            }
            int state = GetInteger("state");
            KeyValuePair<string, int> current = states.FirstOrDefault(s => s.Value == state);
            return new AnimatorStateInfo(StringToHash(current.Key ?? states[0].Key));
        }

        public bool IsInTransition(int layer) => transitions.Any(t => GetInteger(t) != 0);

        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layer)
        {
            string active = transitions.FirstOrDefault(t => GetInteger(t) != 0);
            return active is null ? default : new AnimatorTransitionInfo(StringToHash(active));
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
