// Stands in for Unity's engine: objects, game objects and their components. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public string name;

		/// <summary>
		/// Here Destroy just calls OnDestroy at once; Unity removes the object and calls it at
		/// frame end.
		/// </summary>
		public static void Destroy(Object obj) => Call(obj, "OnDestroy");

		internal static void Call(object target, string method) =>
			target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(target, null);

		public override string ToString() => name;
	}

	public class GameObject : Object
	{
		private readonly List<Component> components = new();

		public GameObject(string name) => this.name = name;

		public T AddComponent<T>() where T : Component, new()
		{
			T component = new() { gameObject = this, name = name };
			components.Add(component);
			Call(component, "Awake");
			return component;
		}

		public T GetComponent<T>() where T : Component => (T)GetComponent(typeof(T));

		public Component GetComponent(Type type) => components.Find(type.IsInstanceOfType);
	}

	public class Component : Object
	{
		public GameObject gameObject;
	}

	public class MonoBehaviour : Component
	{
	}
}
