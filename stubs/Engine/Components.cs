// Stand-in for Unity's built-in components that the game uses: Animator (with a small controller
// that the player fills per scene: states, clip lengths, animation events, transitions and
// StateMachineBehaviours), Renderer, Material, Camera, CanvasGroup, AudioSource, AudioClip and
// BoxCollider. Nothing is drawn or heard.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Material
    {
        public Color color = Color.white;
    }

    public class Renderer : Component
    {
        Material ownMaterial;
        public bool enabled { get; set; } = true;
        public Material material => ownMaterial ??= new Material();
        /// <summary>Host side: the mesh's box in the object's own space.</summary>
        public Bounds localBounds { get; } = new Bounds(Vector3.zero, Vector3.one);

        /// <summary>World-space box of the mesh, from the object's transform.</summary>
        public Bounds bounds
        {
            get
            {
                var b = localBounds;
                var world = new Bounds(Corner(b, 0), Vector3.zero);
                for (int i = 1; i < 8; i++) world.Encapsulate(Corner(b, i));
                return world;
            }
        }

        Vector3 Corner(Bounds b, int i)
        {
            var local = new Vector3((i & 1) == 0 ? b.min.x : b.max.x, (i & 2) == 0 ? b.min.y : b.max.y, (i & 4) == 0 ? b.min.z : b.max.z);
            var point = local;
            for (var t = transform; t != null; t = t.parent)
                point = t.localPosition + t.localRotation * Vector3.Scale(t.localScale, point);
            return point;
        }
    }

    public class MeshRenderer : Renderer { }

    public class Collider : Component { }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip) => PlayerLoop.Print("SE " + clip?.name);
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        /// <summary>The active, enabled camera on an object tagged MainCamera.</summary>
        public static Camera main => GameObject.all
            .Where(g => !g.isPrefab && g.tag == "MainCamera" && g.activeInHierarchy)
            .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

        /// <summary>Plain pinhole projection: x, y in pixels from the bottom left, z the depth.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float focal = Screen.height / 2f / (float)Math.Tan(fieldOfView * Math.PI / 360.0);
            float depth = Math.Abs(local.z) < 1e-5f ? 1e-5f : local.z;
            return new Vector3(Screen.width / 2f + focal * local.x / depth, Screen.height / 2f + focal * local.y / depth, local.z);
        }
    }

    public struct AnimatorStateInfo
    {
        public string name;
        public float length;
    }

    public class StateMachineBehaviour
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    /// <summary>Host side: an animation event at a time in a state's clip, sent like SendMessage.</summary>
    public class AnimationEvent
    {
        public string functionName;
        public int intParameter;
        public float time;
    }

    /// <summary>Host side: one state with its clip length and events, in time order.</summary>
    public class AnimatorState
    {
        public string name;
        public float length = 1f;
        /// <summary>State entered when the clip ends; none: the clip loops.</summary>
        public string next;
        public readonly List<AnimationEvent> events = new List<AnimationEvent>();
        public readonly List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
    }

    /// <summary>Host side: a move to a state when a trigger is set or a bool/int parameter has a value.</summary>
    public class AnimatorTransition
    {
        public string from;   // null: from any state
        public string to;
        public string parameter;
        public object value;  // null: trigger
    }

    /// <summary>Host side: the states and transitions that the player gives an Animator.</summary>
    public class AnimatorController
    {
        public readonly List<AnimatorState> states = new List<AnimatorState>();
        public readonly List<AnimatorTransition> transitions = new List<AnimatorTransition>();
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        readonly HashSet<string> triggers = new HashSet<string>();
        AnimatorState state;
        float stateTime;
        int nextEvent;

        public float speed { get; set; } = 1f;
        public AnimatorController controller;
        public string CurrentState => state?.name;
        public IReadOnlyDictionary<string, object> Parameters => parameters;

        public void SetBool(string name, bool value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && v is bool b && b;
        public void SetInteger(string name, int value) => parameters[name] = value;
        public int GetInteger(string name) => parameters.TryGetValue(name, out var v) && v is int i ? i : 0;
        public void SetTrigger(string name) => triggers.Add(name);

        internal void Advance(float dt)
        {
            if (controller == null || controller.states.Count == 0) return;
            if (state == null) Enter(controller.states[0].name);
            foreach (var t in controller.transitions)
            {
                if ((t.from != null && t.from != state.name) || (t.from == null && t.to == state.name && t.value != null)) continue;
                bool met = t.value == null ? triggers.Remove(t.parameter) : parameters.TryGetValue(t.parameter, out var v) && v.Equals(t.value);
                if (met) { Enter(t.to); break; }
            }
            var current = state;
            foreach (var b in current.behaviours) b.OnStateUpdate(this, Info, 0);
            stateTime += dt * speed;
            while (state == current && nextEvent < current.events.Count && current.events[nextEvent].time <= stateTime + 1e-5f)
                Send(current.events[nextEvent++]);
            if (state == current && stateTime >= current.length)
            {
                if (current.next != null) Enter(current.next);
                else { stateTime -= current.length; nextEvent = 0; }
            }
        }

        AnimatorStateInfo Info => new AnimatorStateInfo { name = state.name, length = state.length };

        void Enter(string name)
        {
            state = controller.states.First(s => s.name == name);
            stateTime = 0;
            nextEvent = 0;
            foreach (var b in state.behaviours) b.OnStateEnter(this, Info, 0);
        }

        void Send(AnimationEvent e)
        {
            foreach (var mb in gameObject.components.OfType<MonoBehaviour>().ToList())
            {
                var m = PlayerLoop.FindMethod(mb.GetType(), e.functionName);
                if (m == null) continue;
                var args = m.GetParameters().Length == 1 ? new object[] { e.intParameter } : null;
                PlayerLoop.Guard(() => m.Invoke(mb, args));
            }
        }
    }
}
