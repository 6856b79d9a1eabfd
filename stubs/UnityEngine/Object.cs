// Stand-in for the Unity engine (the host): objects, components and their messages.
// Nothing here is Unity's code; it does what src/ needs of the host, as DESIGN.md lays out.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum HideFlags
	{
		HideAndDontSave = 61
	}

	public class Object
	{
		[NonSerialized] internal bool destroyed_;
		[NonSerialized] string name_;

		public virtual string name
		{
			get { return name_; }
			set { name_ = value; }
		}

		public HideFlags hideFlags { get; set; }

		static bool IsNull(Object o)
		{
			return ReferenceEquals(o, null) || o.destroyed_;
		}

		public static bool operator ==(Object a, Object b)
		{
			if (IsNull(a) || IsNull(b))
			{
				return IsNull(a) && IsNull(b);
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public override bool Equals(object other)
		{
			return other is Object o ? this == o : other == null && IsNull(this);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string ToString()
		{
			return name + " (" + GetType().Name + ")";
		}

		/// <summary>
		/// The delay t is ignored, and the object goes at once through DestroyImmediate. Unity
		/// waits t seconds and then destroys the object at the end of the frame, so code after a
		/// Destroy call here already sees the object as gone.
		/// </summary>
		public static void Destroy(Object obj, float t = 0f)
		{
			DestroyImmediate(obj);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (IsNull(obj))
			{
				return;
			}
			if (obj is GameObject go)
			{
				go.DestroySelf();
			}
			else if (obj is Component c)
			{
				c.gameObject.RemoveComponent(c);
			}
			else
			{
				obj.destroyed_ = true;
			}
		}

		// No scene is ever unloaded by the stand-in, so every object already stays.
		public static void DontDestroyOnLoad(Object target)
		{
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			foreach (var go in Engine.Objects())
			{
				if (!go.activeInHierarchy)
				{
					continue;
				}
				foreach (var c in go.components_)
				{
					if (c is T found)
					{
						return found;
					}
				}
			}
			return null;
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Instantiate((Object)original);
		}

		public static Object Instantiate(Object original)
		{
			if (original is GameObject go)
			{
				return Cloner.Clone(go);
			}
			if (original is Component c)
			{
				var copy = Cloner.Clone(c.gameObject);
				return copy.components_[c.gameObject.components_.IndexOf(c)];
			}
			// Any other object is copied field by field, so arrays, lists and other references it
			// holds are shared with the original. Unity makes its own copy of the serialized data
			// instead.
			var clone = (Object)original.MemberwiseClone();
			clone.name = original.name + "(Clone)";
			return clone;
		}
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject, new()
		{
			var so = new T();
			Messages.Send(so, "Awake");
			Messages.Send(so, "OnEnable");
			return so;
		}
	}

	public sealed class GameObject : Object
	{
		[NonSerialized] internal readonly List<Component> components_ = new List<Component>();
		[NonSerialized] bool activeSelf_ = true;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			components_.Add(new Transform { gameObject_ = this });
			Engine.Add(this);
		}

		public Transform transform
		{
			get { return (Transform)components_[0]; }
		}

		public bool activeSelf
		{
			get { return activeSelf_; }
		}

		public bool activeInHierarchy
		{
			get
			{
				var parent = transform.parent;
				return activeSelf_ && !destroyed_ && (parent == null || parent.gameObject.activeInHierarchy);
			}
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			if (type.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(type) != null)
			{
				return null;
			}
			foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (var required in require.types)
				{
					if (required != null && GetComponent(required) == null)
					{
						AddComponent(required);
					}
				}
			}
			var component = Attach(type);
			if (activeInHierarchy)
			{
				Messages.Wake(component);
			}
			return component;
		}

		// Adds a component without its messages; a RectTransform takes the Transform's place.
		internal Component Attach(Type type)
		{
			var component = (Component)Activator.CreateInstance(type, true);
			component.gameObject_ = this;
			if (component is RectTransform rect)
			{
				rect.TakePlaceOf(transform);
				components_[0] = rect;
			}
			else
			{
				components_.Add(component);
			}
			return component;
		}

		public T GetComponent<T>()
		{
			foreach (var c in components_)
			{
				if (c is T found)
				{
					return found;
				}
			}
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (var c in components_)
			{
				if (type.IsInstanceOfType(c))
				{
					return c;
				}
			}
			return null;
		}

		public void SetActive(bool value)
		{
			if (activeSelf_ == value || destroyed_)
			{
				return;
			}
			var parent = transform.parent;
			var parentActive = parent == null || parent.gameObject.activeInHierarchy;
			activeSelf_ = value;
			if (parentActive)
			{
				Messages.Activate(this, value);
			}
		}

		internal void SetActiveSilently(bool value)
		{
			activeSelf_ = value;
		}

		internal void RemoveComponent(Component c)
		{
			if (c is Transform)
			{
				return;
			}
			if (activeInHierarchy)
			{
				Messages.Disable(c);
			}
			if (c.awoken_)
			{
				Messages.Send(c, "OnDestroy");
			}
			components_.Remove(c);
			c.destroyed_ = true;
		}

		internal void DestroySelf()
		{
			if (activeInHierarchy)
			{
				Messages.Activate(this, false);
			}
			Teardown();
			transform.SetParent(null, false);
		}

		void Teardown()
		{
			foreach (var c in components_.ToArray())
			{
				if (c.awoken_)
				{
					Messages.Send(c, "OnDestroy");
				}
			}
			foreach (var child in transform.children_.ToArray())
			{
				child.gameObject.Teardown();
			}
			foreach (var c in components_)
			{
				c.destroyed_ = true;
			}
			destroyed_ = true;
			Engine.Remove(this);
		}
	}

	public class Component : Object
	{
		[NonSerialized] internal bool awoken_;
		[NonSerialized] internal bool started_;

		[NonSerialized] internal GameObject gameObject_;

		public GameObject gameObject
		{
			get { return gameObject_; }
		}

		public Transform transform
		{
			get { return gameObject.transform; }
		}

		public override string name
		{
			get { return gameObject.name; }
			set { gameObject.name = value; }
		}

		public T GetComponent<T>()
		{
			return gameObject.GetComponent<T>();
		}
	}

	public class Behaviour : Component
	{
		bool enabled_ = true;

		public bool enabled
		{
			get { return enabled_; }
			set
			{
				if (enabled_ == value)
				{
					return;
				}
				var live = !destroyed_ && awoken_ && gameObject.activeInHierarchy;
				if (live && !value)
				{
					Messages.Disable(this);
				}
				enabled_ = value;
				if (live && value)
				{
					Messages.Send(this, "OnEnable");
				}
			}
		}

		public bool isActiveAndEnabled
		{
			get { return enabled_ && !destroyed_ && gameObject.activeInHierarchy; }
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Engine.StartCoroutine(this, routine);
		}

		public void StopCoroutine(Coroutine routine)
		{
			Engine.Stop(routine);
		}
	}

	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner_;
		internal IEnumerator routine_;
		internal object waitFor_;
		internal int startFrame_;
		internal bool done_;
	}

	// Finds and sends the messages, by name and at any access level, as Unity does.
	static class Messages
	{
		static readonly Dictionary<(Type, string), MethodInfo> cache_ = new Dictionary<(Type, string), MethodInfo>();

		static MethodInfo Find(Type type, string message)
		{
			if (cache_.TryGetValue((type, message), out var method))
			{
				return method;
			}
			for (var t = type; t != null && method == null; t = t.BaseType)
			{
				method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			}
			cache_[(type, message)] = method;
			return method;
		}

		public static void Send(Object target, string message)
		{
			var method = Find(target.GetType(), message);
			if (method == null)
			{
				return;
			}
			try
			{
				method.Invoke(target, null);
			}
			catch (TargetInvocationException e)
			{
				// An exception thrown by the message method reaches the code that sent the
				// message, with its own stack trace, so AddComponent or SetActive stops there.
				// Unity logs such an exception instead of throwing it to the sender.
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
			}
		}

		// Awake, then OnEnable, on a component of an active GameObject.
		public static void Wake(Component c)
		{
			if (c.destroyed_)
			{
				return;
			}
			if (!c.awoken_)
			{
				c.awoken_ = true;
				Send(c, "Awake");
			}
			if (!c.destroyed_ && c is Behaviour b && b.enabled && c.gameObject.activeInHierarchy)
			{
				Send(c, "OnEnable");
			}
		}

		public static void Disable(Component c)
		{
			if (c.awoken_ && c is Behaviour b && b.enabled)
			{
				Send(c, "OnDisable");
			}
		}

		// The GameObject has become active or inactive in the hierarchy: tell it and its active children.
		public static void Activate(GameObject go, bool active)
		{
			foreach (var c in go.components_.ToArray())
			{
				if (go.destroyed_ || active && !go.activeInHierarchy)
				{
					return;
				}
				if (active)
				{
					Wake(c);
				}
				else
				{
					Disable(c);
				}
			}
			foreach (var child in go.transform.children_.ToArray())
			{
				if (child.gameObject.activeSelf)
				{
					Activate(child.gameObject, active);
				}
			}
		}
	}

	// Instantiate: copies a GameObject hierarchy and the serialized fields of its components.
	static class Cloner
	{
		public static GameObject Clone(GameObject original)
		{
			var map = new Dictionary<Object, Object>();
			var copy = CreateCopies(original, map);
			foreach (var entry in map)
			{
				if (entry.Key is Component c)
				{
					CopyFields(c, entry.Value, c.GetType(), map);
				}
			}
			copy.name = original.name + "(Clone)";
			if (original.activeSelf)
			{
				copy.SetActive(true);
			}
			return copy;
		}

		static GameObject CreateCopies(GameObject original, Dictionary<Object, Object> map)
		{
			var copy = new GameObject(original.name);
			copy.SetActiveSilently(false);
			map[original] = copy;
			foreach (var c in original.components_)
			{
				map[c] = c is Transform && !(c is RectTransform) ? copy.transform : copy.Attach(c.GetType());
			}
			foreach (var child in original.transform.children_)
			{
				var childCopy = CreateCopies(child.gameObject, map);
				childCopy.transform.SetParent(copy.transform, false);
				childCopy.SetActiveSilently(child.gameObject.activeSelf);
			}
			return copy;
		}

		static bool IsSerialized(FieldInfo field, bool engineType)
		{
			if (field.IsStatic || field.IsNotSerialized || field.IsInitOnly && !engineType)
			{
				return false;
			}
			return engineType || field.IsPublic || field.IsDefined(typeof(SerializeField), true);
		}

		static void CopyFields(object source, object target, Type type, Dictionary<Object, Object> map)
		{
			for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
			{
				var engineType = t.Assembly == typeof(Object).Assembly;
				foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!IsSerialized(field, engineType))
					{
						continue;
					}
					if (TryCopy(field.GetValue(source), field.FieldType, map, out var value))
					{
						field.SetValue(target, value);
					}
				}
			}
		}

		// False where Unity would not serialize the value: the field keeps what its constructor gave it.
		static bool TryCopy(object value, Type type, Dictionary<Object, Object> map, out object copy)
		{
			copy = value;
			if (value == null || value is string || type.IsValueType)
			{
				return !(value is Delegate);
			}
			if (value is Object o)
			{
				copy = map.TryGetValue(o, out var mapped) ? mapped : o;
				return true;
			}
			if (value is Array array)
			{
				var elementType = type.GetElementType();
				var arrayCopy = Array.CreateInstance(elementType, array.Length);
				for (var i = 0; i < array.Length; i++)
				{
					TryCopy(array.GetValue(i), elementType, map, out var item);
					arrayCopy.SetValue(item, i);
				}
				copy = arrayCopy;
				return true;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var elementType = type.GetGenericArguments()[0];
				var listCopy = (IList)Activator.CreateInstance(type);
				foreach (var item in (IList)value)
				{
					TryCopy(item, elementType, map, out var itemCopy);
					listCopy.Add(itemCopy);
				}
				copy = listCopy;
				return true;
			}
			if (type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly && !(value is Delegate))
			{
				copy = Activator.CreateInstance(type, true);
				CopyFields(value, copy, type, map);
				return true;
			}
			return false;
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponent : Attribute
	{
		public readonly Type[] types;

		public RequireComponent(Type type) : this(new[] { type })
		{
		}

		public RequireComponent(Type type, Type type2) : this(new[] { type, type2 })
		{
		}

		RequireComponent(Type[] types)
		{
			this.types = types;
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class DisallowMultipleComponent : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public abstract class PropertyAttribute : Attribute
	{
	}

	public sealed class TextAreaAttribute : PropertyAttribute
	{
	}
}

namespace UnityEngine.Serialization
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public sealed class FormerlySerializedAsAttribute : System.Attribute
	{
		/// <summary>
		/// The old name is dropped here. Unity keeps it in the attribute's oldName property and
		/// uses it to load data saved under that name.
		/// </summary>
		public FormerlySerializedAsAttribute(string oldName)
		{
		}
	}
}
