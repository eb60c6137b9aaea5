// Stand-in for Unity's Instantiate: copies a GameObject hierarchy (or an asset) with its components and field values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        static readonly Type[] engineTypes = { typeof(Object), typeof(Component), typeof(MonoBehaviour), typeof(GameObject) };
        static readonly HashSet<string> skippedFields = new HashSet<string> { "enableCalled", "parentValue", "children" };

        // Fields to copy: for the stand-ins' own types every field (they hold what Unity would
        // serialize); for the game's types the fields Unity serializes (public or [SerializeField],
        // not [NonSerialized], readonly or of a type Unity can't serialize). The rest keep the
        // values the copy's constructor gave them, as in Unity.
        static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out FieldInfo[] fields)) return fields;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                if (engineTypes.Contains(t)) continue;
                bool stub = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((t == typeof(Behaviour) || t == typeof(Transform)) && skippedFields.Contains(f.Name)) continue;
                    if (stub || Serialized(f)) list.Add(f);
                }
            }
            return fieldCache[type] = list.ToArray();
        }

        static bool Serialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsNotSerialized) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) return false;
            Type t = f.FieldType;
            if (t.IsArray) t = t.GetElementType();
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) t = t.GetGenericArguments()[0];
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsGenericType && !t.IsValueType) return false;
            return t.IsDefined(typeof(SerializableAttribute), false) || t.IsValueType && t.Assembly == typeof(Object).Assembly;
        }

        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (source == null)
            {
                // MemberwiseClone first copies every field, so on an asset copy the fields left
                // out by Fields keep the original's values, not the constructor's as Unity gives
                // them.
                Object copy = (Object)memberwiseClone.Invoke(original, null);
                copy.instanceId = Object.NewId();
                copy.destroyPending = false;
                map[original] = copy;
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject so) ScriptableObject.Awaken(so);
                return copy;
            }

            GameObject root = CopyTree(source, map);
            root.name = source.name + "(Clone)";
            foreach (var kv in map.ToArray())
                if (kv.Key is Component c) CopyFields(c, (Component)kv.Value, map);

            bool active = root.activeSelfValue;
            root.activeSelfValue = false;
            if (position.HasValue) { root.transform.SetParent(parent, false); root.transform.position = position.Value; root.transform.rotation = rotation.Value; }
            else
            {
                if (worldSpace) { root.transform.localPosition = source.transform.position; root.transform.localRotation = source.transform.rotation; root.transform.localScale = source.transform.lossyScale; }
                root.transform.SetParent(parent, worldSpace);
            }
            root.activeSelfValue = active;
            foreach (var kv in map)
                if (kv.Value is Component c && !(c is Transform)) EngineLoop.ComponentAdded(c);
            return (Object)map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
        {
            GameObject go = new GameObject(src.name) { tag = src.tag, layer = src.layer };
            go.activeSelfValue = src.activeSelfValue;
            map[src] = go;
            if (src.transform is RectTransform && !(go.transform is RectTransform)) go.ReplaceTransform(new RectTransform());
            map[src.transform] = go.transform;
            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(go);
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in src.transform.children)
            {
                GameObject cc = CopyTree(child.gameObject, map);
                cc.transform.parentValue = go.transform;
                go.transform.children.Add(cc.transform);
            }
            return go;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in Fields(from.GetType()))
                f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        static bool DeepCopied(Type t)
        {
            if (t.IsArray) return true;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return true;
            string asm = t.Assembly.GetName().Name;
            return t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && !asm.StartsWith("System") && asm != "mscorlib" && asm != "netstandard";
        }

        // References into the copied hierarchy point into the copy; serializable plain objects and lists are copied.
        static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (v is Object uo) return map.TryGetValue(uo, out object m) ? m : v;
            Type t = v.GetType();
            if (t.IsValueType || v is string || !DeepCopied(t)) return v;
            // Looking up the map keeps one plain object that is reached through two fields as one
            // shared object in the copy, unlike Unity's serialization, which gives each field its
            // own copy.
            if (map.TryGetValue(v, out object done)) return done;
            if (v is Array a)
            {
                Array copy = (Array)a.Clone();
                map[v] = copy;
                if (!t.GetElementType().IsValueType || a.Rank == 1)
                    for (int i = 0; i < a.Length && a.Rank == 1; i++) copy.SetValue(CopyValue(a.GetValue(i), map), i);
                return copy;
            }
            if (v is IList list && t.IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(t);
                map[v] = copy;
                foreach (object e in list) copy.Add(CopyValue(e, map));
                return copy;
            }
            object clone = memberwiseClone.Invoke(v, null);
            map[v] = clone;
            CopyFields(v, clone, map);
            return clone;
        }
    }
}
