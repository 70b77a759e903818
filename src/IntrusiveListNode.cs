/*
 * Gives a component subclass typed next and prev links that Unity does not serialize.
 */
using System;
using UnityEngine;

public class IntrusiveListNode<T> : MonoBehaviour where T : IntrusiveListNode<T>
{
	[NonSerialized]
	public T next;
	[NonSerialized]
	public T prev;
}
