/*
 * Runs an action on a Transform and on every descendant, depth-first with each parent before its
 * children, using an explicit stack instead of recursion. Each stack entry remembers which child
 * of its transform it has reached. The loop advances the top entry, acts on that child and pushes
 * it, and pops entries that have no children left.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public static class Tools
{
	public static void ApplyInHierarchy (Transform RootNode, Action<Transform> Action)
	{
		if (RootNode == null || Action == null)
			return;

		Stack<TransformNode> TreeStack = new Stack<TransformNode>();

		// The root is handled before the loop; for example, root A with children B and C, and
		// grandchild D under B, is visited A, B, D, C.
		Action (RootNode);

		TreeStack.Push (new TransformNode (RootNode));
		while (!TreeStack.IsEmpty) {
			if (TreeStack.Top.MoveToNextChild ()) {
				Action (TreeStack.Top.CurrentChild);
				TreeStack.Push (new TransformNode (TreeStack.Top.CurrentChild));
			} else {
				TreeStack.Pop ();
			}
		}
	}

	private class TransformNode
	{
		private Transform m_Transform;
		/// <summary>
		/// Starts at -1 so that the first MoveToNextChild lands on child 0.
		/// </summary>
		private int m_ChildIndex;

		public TransformNode(Transform Transform)
		{
			m_Transform = Transform;
			m_ChildIndex = -1;
		}

		public Transform Transform
		{
			get
			{
				return m_Transform;
			}
		}

		public Transform CurrentChild
		{
			get
			{
				// Only meaningful after MoveToNextChild has returned true.
				return (m_ChildIndex < m_Transform.childCount) ? m_Transform.GetChild (m_ChildIndex) : null;
			}
		}

		public bool MoveToFirstChild()
		{
			m_ChildIndex = -1;
			return MoveToNextChild ();
		}

		public bool MoveToNextChild()
		{
			m_ChildIndex++;
			return m_ChildIndex < m_Transform.childCount;
		}
	}

	public class Stack<T>
	{
		private List<T> m_Stack;

		public Stack()
		{
			m_Stack = new List<T> ();
		}

		public T Push(T NewItem)
		{
			m_Stack.Add (NewItem);
			return NewItem;
		}

		/// <summary>
		/// Returns default instead of throwing when empty, as Top also does.
		/// </summary>
		public T Pop()
		{
			if (m_Stack.Count == 0)
				return default(T);
			T ret = Top;
			m_Stack.RemoveAt (m_Stack.Count-1);
			return ret;
		}

		public bool IsEmpty
		{
			get
			{
				return m_Stack.Count == 0;
			}
		}

		public T Top
		{
			get
			{
				return (m_Stack.Count == 0) ? default(T) : m_Stack [m_Stack.Count - 1];
			}
		}
	}
}
