using UnityEngine;
using DALTETEC.Neverending;

namespace TorroVex
{
	/// <summary>
	/// An environment: its ambience, the camera dust played in it, and the junction objects placed
	/// where the track enters it (junctionBegin, the cap the track keeps ahead of the player) and
	/// leaves it (junctionEnd). Junction copies are made on first use.
	/// </summary>
	[AddComponentMenu("TorroVex/Neverending/StrawberryEnvData")]
	public class StrawberryEnvData : NeverendingEnvData<StrawberryEnv>
	{
		public AudioClip ambience;
		public int dustType;
		public GameObject junctionBegin;
		public GameObject junctionEnd;

		protected bool initialized;
		protected GameObject junctionBeginInstance;
		protected GameObject junctionEndInstance;

		public bool IsInitialized ()
		{
			return initialized;
		}

		public void PlaceJunctionEnd (StrawberryBlock lastBlock)
		{
			Initialize ();
			PlaceAtEnd (junctionEndInstance, lastBlock);
		}

		/// <summary>
		/// Places the cap where lastBlock ends; minTrackPos is that track position.
		/// </summary>
		public GameObject PlaceJunctionBegin (StrawberryBlock lastBlock, out float minTrackPos)
		{
			Initialize ();
			PlaceAtEnd (junctionBeginInstance, lastBlock);
			minTrackPos = lastBlock.GetEndTrackPosition (0);
			return junctionBeginInstance;
		}

		public void QuitGame ()
		{
			junctionBeginInstance.SetActive (false);
			junctionEndInstance.SetActive (false);
		}

		protected void Initialize ()
		{
			if (initialized)
			{
				return;
			}
			initialized = true;
			junctionBeginInstance = (GameObject)Instantiate (junctionBegin);
			junctionEndInstance = (GameObject)Instantiate (junctionEnd);
		}

		protected void PlaceAtEnd (GameObject junction, StrawberryBlock lastBlock)
		{
			Vector3 position;
			Quaternion rotation;
			lastBlock.GetAnchor (0, out position, out rotation);
			junction.transform.position = position;
			junction.transform.rotation = rotation;
			junction.SetActive (true);
		}
	}
}
