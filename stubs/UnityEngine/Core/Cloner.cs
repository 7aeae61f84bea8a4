// Stand-in for the Unity engine's Instantiate: copies a GameObject's whole hierarchy and its
// components. Fields are copied as the engine serializes them (values, strings, arrays, lists,
// serializable classes; [NonSerialized] fields and delegates keep the new object's own values), and
// references that point inside the copied hierarchy are re-pointed at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags FieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object Clone(Object original, Transform parent, bool worldSpace, bool setPose, Vector3 pos, Quaternion rot)
        {
            if ((object)original == null || original.m_Destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");

            GameObject srcRoot = original as GameObject;
            Component srcComp = original as Component;
            if ((object)srcComp != null) srcRoot = srcComp.gameObject;
            if ((object)srcRoot == null)
            {
                Object copy = original.ShallowCopy();
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject) Runtime.RegisterLoose(copy);
                return copy;
            }

            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = CopyObject(srcRoot, map, pairs);
            foreach (KeyValuePair<Component, Component> p in pairs) CopyFields(p.Key, p.Value, map);
            root.name = srcRoot.name + "(Clone)";

            if ((object)parent != null && !parent.m_Destroyed) root.transform.RawSetParent(parent);
            if (setPose)
            {
                root.transform.position = pos;
                root.transform.rotation = rot;
            }
            else if ((object)parent != null && worldSpace)
            {
                root.transform.position = srcRoot.transform.position;
                root.transform.rotation = srcRoot.transform.rotation;
            }

            foreach (KeyValuePair<Component, Component> p in pairs)
                if (p.Value is MonoBehaviour mb) Runtime.RegisterBehaviourQuiet(mb);
            Runtime.RefreshHierarchy(root);

            if ((object)srcComp != null) return (Object)map[srcComp];
            return root;
        }

        static GameObject CopyObject(GameObject src, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject dst = new GameObject(src.name, src.activeSelf);
            dst.tag = src.tag;
            dst.layer = src.layer;
            dst.isStatic = src.isStatic;
            dst.hideFlags = src.hideFlags;
            map[src] = dst;
            if (src.transform.GetType() != typeof(Transform)) dst.AddComponent(src.transform.GetType());
            dst.transform.CopyLocalsFrom(src.transform);
            map[src.transform] = dst.transform;
            pairs.Add(new KeyValuePair<Component, Component>(src.transform, dst.transform));

            foreach (Component c in src.ComponentList)
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component copy = (Component)New(c.GetType());
                dst.AddClonedComponent(copy);
                copy.hideFlags = c.hideFlags;
                if (c is Behaviour b) ((Behaviour)copy).m_Enabled = b.m_Enabled;
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in src.transform.ChildList)
            {
                GameObject childCopy = CopyObject(child.gameObject, map, pairs);
                childCopy.transform.RawSetParent(dst.transform);
            }
            return dst;
        }

        static object New(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }

        static bool IsEngineBase(Type t)
        {
            return t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component) ||
                   t == typeof(Transform) || t == typeof(Object) || t == typeof(object);
        }

        // Fields declared by the engine stand-ins (this assembly) are all copied, as the engine copies
        // its own state; fields declared by game scripts only when the engine would serialize them.
        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            Assembly engine = typeof(Object).Assembly;
            for (Type t = src.GetType(); t != null && !IsEngineBase(t); t = t.BaseType)
            {
                bool script = t.Assembly != engine;
                foreach (FieldInfo f in t.GetFields(FieldFlags))
                {
                    if (f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (script && !IsSerializedField(f)) continue;
                    object value;
                    if (TryCloneValue(f.GetValue(src), map, out value)) f.SetValue(dst, value);
                }
            }
        }

        static bool IsSerializedField(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsLiteral) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) return false;
            return IsSerializableType(f.FieldType, true);
        }

        static bool IsSerializableType(Type t, bool allowCollection)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsPointer) return false;
            if (t.IsArray) return allowCollection && t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), false);
            if (t.IsGenericType)
                return allowCollection && t.GetGenericTypeDefinition() == typeof(List<>) && IsSerializableType(t.GetGenericArguments()[0], false);
            if (t.Assembly == typeof(Object).Assembly && t.Namespace != null && t.Namespace.StartsWith("UnityEngine")) return true;
            return t.IsSerializable;
        }

        // Copies one serialized value; false when the engine would not serialize it.
        static bool TryCloneValue(object v, Dictionary<object, object> map, out object result)
        {
            result = v;
            // A null value stays null, so a null array, list or serializable-class field in a
            // script is still null in the clone, whereas Unity's serializer gives such fields an
            // empty array or list or a default-constructed instance.
            if (v == null) return true;
            Type vt = v.GetType();
            if (vt.IsPrimitive || vt.IsEnum || v is string || v is decimal) return true;
            if (v is Object o)
            {
                object mapped;
                if (map.TryGetValue(o, out mapped)) result = mapped;
                return true;
            }
            if (vt.IsValueType) return true;
            if (v is Delegate) return false;
            object done;
            // Each non-Object reference is copied once and then looked up in map, so two fields
            // that share one object still share its copy and cycles end here, whereas Unity's
            // serializer copies such references by value, gives each field its own copy, and stops
            // nesting after ten levels.
            if (map.TryGetValue(v, out done)) { result = done; return true; }

            if (v is Array arr)
            {
                Array copy = Array.CreateInstance(vt.GetElementType(), arr.Length);
                map[v] = copy;
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CloneOrKeep(arr.GetValue(i), map), i);
                result = copy;
                return true;
            }
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(vt);
                map[v] = copy;
                foreach (object e in (IList)v) copy.Add(CloneOrKeep(e, map));
                result = copy;
                return true;
            }
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                IDictionary copy = (IDictionary)Activator.CreateInstance(vt);
                map[v] = copy;
                foreach (DictionaryEntry e in (IDictionary)v) copy[CloneOrKeep(e.Key, map)] = CloneOrKeep(e.Value, map);
                result = copy;
                return true;
            }
            bool engineState = vt.Assembly == typeof(Object).Assembly && vt.Namespace != null && vt.Namespace.StartsWith("UnityEngine");
            if (vt.IsSerializable || engineState)
            {
                object copy = New(vt);
                map[v] = copy;
                CopyFields(v, copy, map);
                result = copy;
                return true;
            }
            return false;
        }

        static object CloneOrKeep(object v, Dictionary<object, object> map)
        {
            object r;
            return TryCloneValue(v, map, out r) ? r : v;
        }
    }
}
