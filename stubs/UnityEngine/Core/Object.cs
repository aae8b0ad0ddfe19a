// Stand-in for the Unity engine: Object with Unity's null, deferred Destroy, Instantiate and the object queries.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    // Lets a value held in a serialized field take part in Instantiate's copy (UnityEvent keeps only its persistent calls).
    internal interface IInstantiateCopy
    {
        object CopyForInstantiate(Func<object, object> copy);
    }

    public class Object
    {
        static int s_nextId;
        [NonSerialized] readonly int m_instanceId = ++s_nextId;
        [NonSerialized] internal bool m_destroyed;
        [NonSerialized] internal bool m_destroyQueued;
        string m_name = "";

        public string name { get => m_name; set => m_name = value ?? ""; }
        public override string ToString() => m_name + " (" + GetType().FullName + ")";
        public override int GetHashCode() => m_instanceId;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            Engine.QueueDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            // The allowDestroyingAssets flag is ignored in this stub, so any live object is
            // destroyed at once, while Unity refuses to destroy an asset unless that flag is true.
            if (!IsNull(obj)) obj.DestroyNow();
        }
        internal virtual void DestroyNow() { m_destroyed = true; }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.m_scene = Engine.DontDestroyScene;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);
        public static Object Instantiate(Object original) => Clone(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Clone(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Clone(original, parent, true, position, rotation);

        static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                Object copy = original.CloneAsset();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject clone;
            using (Engine.SuspendAwake())
            {
                clone = CloneHierarchy(srcGo, map);
                foreach (var pair in map.ToList()) CopyFields(pair.Key, pair.Value, map);
                clone.name = srcGo.name + "(Clone)";
                if (parent != null) clone.transform.SetParent(parent, worldStays);
                if (position.HasValue) clone.transform.position = position.Value;
                if (rotation.HasValue) clone.transform.rotation = rotation.Value;
            }
            Engine.ActivateNew(clone);
            return original is GameObject ? clone : map[original];
        }

        // Copies of assets that are not GameObjects (materials, textures, scriptable objects).
        internal virtual Object CloneAsset()
        {
            var copy = (Object)MemberwiseClone();
            typeof(Object).GetField("m_instanceId", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(copy, ++s_nextId);
            CopyFields(this, copy, new Dictionary<Object, Object>());
            return copy;
        }

        static GameObject CloneHierarchy(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name);
            go.m_activeSelf = src.m_activeSelf;
            go.tag = src.tag;
            go.layer = src.layer;
            map[src] = go;
            foreach (Component c in src.m_components)
            {
                if (c is Transform)
                {
                    if (c is RectTransform && !(go.transform is RectTransform)) go.AddComponent<RectTransform>();
                    map[c] = go.transform;
                    continue;
                }
                map[c] = go.AddComponentInternal(c.GetType());
            }
            foreach (Transform child in src.transform.m_children)
                CloneHierarchy(child.gameObject, map).transform.SetParent(go.transform, false);
            return go;
        }

        static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();
        static readonly Assembly s_engine = typeof(Object).Assembly;

        // The fields that Unity serializes (and so Instantiate copies); for the engine's own types, all but [NonSerialized].
        internal static FieldInfo[] SerializedFieldsOf(Type t) => SerializedFields(t).Where(f => f.DeclaringType.Assembly != s_engine || !typeof(Object).IsAssignableFrom(f.DeclaringType)).ToArray();
        internal static FieldInfo[] SerializedFields(Type t)
        {
            lock (s_fields)
            {
                if (s_fields.TryGetValue(t, out var cached)) return cached;
                var list = new List<FieldInfo>();
                for (Type k = t; k != null && k != typeof(object); k = k.BaseType)
                    foreach (var f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsNotSerialized || f.IsInitOnly || (k == typeof(Object) && f.Name != "m_name")) continue;
                        if (k.Assembly == s_engine || f.IsPublic || f.IsDefined(typeof(SerializeField), true)) list.Add(f);
                    }
                return s_fields[t] = list.ToArray();
            }
        }

        static void CopyFields(Object src, Object dst, Dictionary<Object, Object> map)
        {
            if (src is GameObject || src is Transform && !(src is RectTransform)) { if (src is Transform t) ((Transform)dst).CopyLocal(t); return; }
            foreach (var f in SerializedFields(src.GetType()))
            {
                if (src is Transform && (f.DeclaringType == typeof(Transform) || f.DeclaringType == typeof(Component))) continue;
                if (f.DeclaringType == typeof(Component)) continue;
                f.SetValue(dst, CopyValue(f.GetValue(src), map));
            }
            if (src is Transform st) ((Transform)dst).CopyLocal(st);
        }

        static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case IInstantiateCopy ic: return ic.CopyForInstantiate(x => CopyValue(x, map));
                case Array a:
                    {
                        var copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                        for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map), i);
                        return copy;
                    }
                case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    {
                        var copy = (IList)Activator.CreateInstance(v.GetType());
                        foreach (object e in l) copy.Add(CopyValue(e, map));
                        return copy;
                    }
            }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || t.Assembly == s_engine || !t.IsDefined(typeof(SerializableAttribute), false) || t.IsGenericType) return v;
            object clone = Activator.CreateInstance(t, true);
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (!f.IsNotSerialized) f.SetValue(clone, CopyValue(f.GetValue(v), map));
            return clone;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) => Engine.FindObjects(type).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.FindObjects(typeof(T)).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = Engine.FindObjects(type).ToArray();
            var typed = (Object[])Array.CreateInstance(type, found.Length);
            Array.Copy(found, typed, found.Length);
            return typed;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Engine.SendMessageTo(so, "Awake");
            Engine.SendMessageTo(so, "OnEnable");
            return so;
        }
    }
}
