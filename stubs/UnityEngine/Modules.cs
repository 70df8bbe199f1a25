// Stand-in for the game engine's smaller modules the scripts name: tilemaps, UI (Slider, RawImage),
// UnityEvent, and the few visual-scripting and UI-toolkit names imported with `using`.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Tilemaps
{
    public class TileBase : ScriptableObject { }

    public class Tile : TileBase
    {
        public Sprite sprite;
    }

    /// <summary>Tiles stored by cell on a grid laid along its transform.</summary>
    public class Tilemap : Behaviour
    {
        [SerializeField] List<Vector3Int> cells = new List<Vector3Int>();
        [SerializeField] List<TileBase> cellTiles = new List<TileBase>();
        public Vector3 cellSize = Vector3.one;

        public TileBase GetTile(Vector3Int position)
        {
            int i = cells.IndexOf(position);
            return i < 0 ? null : cellTiles[i];
        }
        public void SetTile(Vector3Int position, TileBase tile)
        {
            int i = cells.IndexOf(position);
            if (i >= 0) { cells.RemoveAt(i); cellTiles.RemoveAt(i); }
            if (tile != null) { cells.Add(position); cellTiles.Add(tile); }
        }

        public BoundsInt cellBounds
        {
            get
            {
                if (cells.Count == 0) return new BoundsInt(Vector3Int.zero, Vector3Int.zero);
                int minX = int.MaxValue, minY = int.MaxValue, maxX = int.MinValue, maxY = int.MinValue;
                foreach (var p in cells)
                {
                    minX = Math.Min(minX, p.x); minY = Math.Min(minY, p.y);
                    maxX = Math.Max(maxX, p.x); maxY = Math.Max(maxY, p.y);
                }
                return new BoundsInt(new Vector3Int(minX, minY, 0), new Vector3Int(maxX - minX + 1, maxY - minY + 1, 1));
            }
        }

        public Vector3Int WorldToCell(Vector3 world)
        {
            Vector3 l = transform.InverseTransformPoint(world);
            return new Vector3Int(Mathf.FloorToInt(l.x / cellSize.x), Mathf.FloorToInt(l.y / cellSize.y), 0);
        }

        /// <summary>
        /// The centre is fixed at half a cell, where the engine's Tilemap uses its tileAnchor, and
        /// cellSize here is a plain field instead of one read from a parent Grid.
        /// </summary>
        public Vector3 GetCellCenterWorld(Vector3Int cell) =>
            transform.TransformPoint(new Vector3((cell.x + 0.5f) * cellSize.x, (cell.y + 0.5f) * cellSize.y, 0f));
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : Behaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public abstract class Selectable : Behaviour { }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : Events.UnityEvent<float> { }

        public float minValue, maxValue = 1f;
        public bool wholeNumbers;
        public SliderEvent onValueChanged = new SliderEvent();
        [SerializeField] float m_Value;

        public float value
        {
            get => m_Value;
            set
            {
                float v = Mathf.Clamp(wholeNumbers ? (float)Math.Round(value) : value, minValue, maxValue);
                if (v == m_Value) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    // Named by a `using static` in src/; nothing of it is used.
    public class GridLayoutGroup : Behaviour { }
}

namespace UnityEngine.Events
{
    public enum PersistentListenerMode { EventDefined, Void, Object, Int, Float, String, Bool }

    /// <summary>A listener a scene wires (target, method name, and an Int or Object argument that replaces the
    /// event's); the host adds it through AddPersistentListener.</summary>
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public PersistentListenerMode mode;
        public int intArgument;
        public Object objectArgument;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] List<PersistentCall> persistentCalls = new List<PersistentCall>();

        public int GetPersistentEventCount() => persistentCalls.Count;
        /// <summary>
        /// These overloads are public on the event in this stub; in the engine, persistent calls
        /// are added through editor tools, not through the event class.
        /// </summary>
        public void AddPersistentListener(Object target, string methodName) => persistentCalls.Add(new PersistentCall { target = target, methodName = methodName });
        public void AddPersistentListener(Object target, string methodName, int argument) => persistentCalls.Add(new PersistentCall { target = target, methodName = methodName, mode = PersistentListenerMode.Int, intArgument = argument });
        public void AddPersistentListener(Object target, string methodName, Object argument) => persistentCalls.Add(new PersistentCall { target = target, methodName = methodName, mode = PersistentListenerMode.Object, objectArgument = argument });

        protected void InvokePersistent(object[] args)
        {
            foreach (var call in persistentCalls.ToArray())
            {
                if (call.target == null) continue;
                var given = call.mode == PersistentListenerMode.Int ? new object[] { call.intArgument } : call.mode == PersistentListenerMode.Object ? new object[] { call.objectArgument } : args;
                var method = call.target.GetType().GetMethod(call.methodName, BindingFlags.Public | BindingFlags.Instance, null, Array.ConvertAll(given, a => a.GetType()), null)
                    ?? call.target.GetType().GetMethod(call.methodName, BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
                try { method.Invoke(call.target, method.GetParameters().Length == 0 ? null : given); }
                catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [NonSerialized] List<Action> listeners = new List<Action>();
        public void AddListener(Action call) => listeners.Add(call);
        public void RemoveListener(Action call) => listeners.Remove(call);
        public void Invoke()
        {
            InvokePersistent(new object[0]);
            foreach (var l in listeners.ToArray()) l();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] List<Action<T0>> listeners = new List<Action<T0>>();
        public void AddListener(Action<T0> call) => listeners.Add(call);
        public void RemoveListener(Action<T0> call) => listeners.Remove(call);
        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (var l in listeners.ToArray()) l(arg0);
        }
    }
}

namespace UnityEngine.UIElements
{
    // Named by a `using` in src/; nothing of it is used.
    internal static class UIElementsNamespace { }
}

namespace Unity.VisualScripting
{
    using UnityEngine;

    public static class ComponentHolderProtocol
    {
        public static T AddComponent<T>(this Component component) where T : Component => component.gameObject.AddComponent<T>();
    }

    // Named by `using static` in src/; nothing of them is used.
    public sealed class Member { }
    public sealed class Metadata { }
}
