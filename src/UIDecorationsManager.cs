/*
 * Singleton that runs once per frame after every Update, letting each registered decoration pool
 * update its decorations and then letting the current cake refresh. Pools join and leave through
 * AddDecorations and RemoveDecorations.
 */
using UnityEngine;
using DALTETEC.Core;

[AddComponentMenu("UI/UIDecorationsManager")]
public class UIDecorationsManager : Manager<UIDecorationsManager>
{
	public static UIDecorationsManager Instance
	{
		get { return Get();}
	}
	
	protected UICake currCake;
	
	protected IntrusiveList<UIDecorationPool> decorations = new IntrusiveList<UIDecorationPool>();
	
	public void	AddDecorations(UIDecorationPool pool){
		decorations.Add(pool);		
	}
	
	public void RemoveDecorations(UIDecorationPool pool){
		decorations.Remove(pool);		
	}
	
	public void SetCurrentCake(UICake cake)
	{
		currCake = cake;
	}
	
	/// <summary>
	/// Expects SetCurrentCake to have been given a non-null cake before this call.
	/// </summary>
	public bool IsInValidArea(Vector3 p){
		return currCake.IsInValidArea(p);	
	}
	
	void LateUpdate()
	{		
		UIDecorationPool curr;
		// Follows each pool's own next link, starting at the list head.
		for (curr = decorations.Head; curr != null; curr = curr.next)
		{			
			curr.UpdateDecorations();
		}
		
		// With no cake set, only the pools update.
		if (currCake != null)
		{
			currCake.UpdateLab();		
		}
	}
	
}
