/*
 * Holds a serialized list of id and rectangle pairs, and GetRect returns the rectangle of the
 * first entry whose id matches.
 */
using UnityEngine;
using System;

public class StickerDecorationsData : ScriptableObject
{
	[Serializable]
	public class DecorationData
	{

		public string id;

		public Rect rect;
	}

	public DecorationData[] data;

	public Rect GetRect (string id)
	{
		var index = Array.FindIndex (data, (d) => {
			return d.id.Equals (id);
		});
		return data [index].rect;
	}
}
