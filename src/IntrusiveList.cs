using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Doubly linked list through the nodes' own next/prev; a removed node keeps its next, so a walk may remove the current node.
/// </summary>
public class IntrusiveList<T> : IEnumerable<T> where T : IntrusiveListNode<T>
{
	private T head;
	private T tail;

	public T Head
	{
		get { return head; }
	}

	public void Add (T node)
	{
		node.prev = tail;
		node.next = null;
		if ((object)tail != null)
		{
			tail.next = node;
		}
		else
		{
			head = node;
		}
		tail = node;
	}

	/// <summary>Unlinks the node; false when it was not in the list.</summary>
	public bool Remove (T node)
	{
		if ((object)node.prev == null && (object)head != node)
		{
			return false;
		}
		if ((object)node.prev != null)
		{
			node.prev.next = node.next;
		}
		else
		{
			head = node.next;
		}
		if ((object)node.next != null)
		{
			node.next.prev = node.prev;
		}
		else
		{
			tail = node.prev;
		}
		node.prev = null;
		return true;
	}

	public IEnumerator<T> GetEnumerator ()
	{
		for (T node = head; (object)node != null; node = node.next)
		{
			yield return node;
		}
	}

	IEnumerator IEnumerable.GetEnumerator ()
	{
		return GetEnumerator ();
	}
}
