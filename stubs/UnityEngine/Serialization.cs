// Stand-in for the Unity engine: what Unity's serializer gives components placed in a scene or
// prefab (empty strings, arrays and lists, new [Serializable] values) and what Instantiate copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
	static class Serialization
	{
		static readonly object skip = new object();
		static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

		/// <summary>The fields Unity serializes: public or engine-held, instance, not readonly.</summary>
		static FieldInfo[] Fields(Type type)
		{
			FieldInfo[] found;
			if (fieldCache.TryGetValue(type, out found)) return found;
			bool engine = type.Assembly == typeof(Object).Assembly;
			var list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					if ((f.IsPublic || engine) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false)) list.Add(f);
			return fieldCache[type] = list.ToArray();
		}

		static bool IsSerializableClass(Type t)
		{
			return !t.IsAbstract && !t.IsInterface && t.Assembly != typeof(object).Assembly
				&& !typeof(Object).IsAssignableFrom(t) && (t.IsDefined(typeof(SerializableAttribute), false) || t == typeof(GUIStyle) || t == typeof(RectOffset));
		}

		static object New(Type t)
		{
			ConstructorInfo ctor = t.GetConstructor(Type.EmptyTypes);
			return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
		}

		internal static void ApplyDefaults(object target) { ApplyDefaults(target, 0); }

		static void ApplyDefaults(object target, int depth)
		{
			if (depth > 6) return;
			foreach (FieldInfo f in Fields(target.GetType()))
			{
				if (f.GetValue(target) != null) continue;
				Type t = f.FieldType;
				object value = null;
				if (t == typeof(string)) value = "";
				else if (t.IsArray) value = Array.CreateInstance(t.GetElementType(), 0);
				else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(t);
				else if (IsSerializableClass(t)) { value = New(t); ApplyDefaults(value, depth + 1); }
				if (value != null) f.SetValue(target, value);
			}
		}

		internal static void CopyFields(object source, object target, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in Fields(source.GetType()))
			{
				object value = Copy(f.GetValue(source), map);
				if (value != skip) f.SetValue(target, value);
			}
		}

		static object Copy(object v, Dictionary<Object, Object> map)
		{
			if (v == null) return null;
			Object o = v as Object;
			if (o != null)
			{
				Object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			Type t = v.GetType();
			if (t.IsValueType || v is string) return v;
			if (t.IsArray)
			{
				Array a = (Array)v, r = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) r.SetValue(Copy(a.GetValue(i), map), i);
				return r;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList r = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)v) r.Add(Copy(item, map));
				return r;
			}
			if (v is GUIStyle) return new GUIStyle((GUIStyle)v);
			if (!IsSerializableClass(t)) return skip;
			object n = RuntimeHelpers.GetUninitializedObject(t);
			CopyFields(v, n, map);
			return n;
		}
	}
}
