/*
 * Works out each frame which logic area the player is in, using the active UI page. Whenever that
 * area changes, it reports the area being left and the time spent in it through TrackStateChange,
 * then restarts the clock. On quit it reports the area that is still current.
 */
global using LogicAreaManager = TorroVex.LogicAreaManager;
using UnityEngine;

namespace TorroVex
{
	public class LogicAreaManager : MonoBehaviour
	{
		public enum LogicArea
		{
			None = -1,
			Offgame,
			Stickers,
			Cakes,
			Ingame,
			Shop,
			COUNT
		}

		protected LogicArea currentLogicArea;
		protected float logicAreaEnterTime;

		private void Awake()
		{
			currentLogicArea = LogicArea.Offgame;
			logicAreaEnterTime = UIManager.Instance.UITimeSource.TotalTime;
		}

		private void OnApplicationQuit()
		{
			float now = UIManager.Instance.UITimeSource.TotalTime;
			float time = now - logicAreaEnterTime;

			StrawberryOmniataManager.Instance.TrackStateChange(currentLogicArea.ToString(), time);
		}

		private void LateUpdate()
		{
			// A page without a UILogicArea component, or no active page at all, counts as Offgame.
			LogicArea newLogicArea = LogicArea.Offgame;
			
			UIPage page = UIManager.Instance.ActivePage;
			if (null != page)
			{
				UILogicArea logicArea = page.gameObject.GetComponent<UILogicArea>();
				if (null != logicArea)
				{
					newLogicArea = logicArea.pageLogicArea;
				}
			}
			
			if (currentLogicArea != newLogicArea)
			{
				float now = UIManager.Instance.UITimeSource.TotalTime;
				float time = now - logicAreaEnterTime;
				
				StrawberryOmniataManager.Instance.TrackStateChange(currentLogicArea.ToString(), time);
				
				// The clock restarts only on a change, so each report covers one continuous stay.
				logicAreaEnterTime = now;
				currentLogicArea = newLogicArea;
			}
		}
	}
}
