// Stands in for the ad SDKs: Chartboost's interstitials and the rewarded-video network behind
// StrawberryCoinsServiceManager. Nothing is shown; an interstitial is logged, and a rewarded video stays
// playing until a test or the host says whether it was watched to the end.
using System;

using UnityEngine;

public class AdNetwork : MonoBehaviour
{
	private Action<bool> videoClosed;

	public void ShowInterstitial (string location)
	{
		Debug.Log ("AdNetwork: interstitial at " + location);
	}

	public bool IsVideoAvailable
	{
		get { return videoClosed == null; }
	}

	/// <summary>Stand-in only: a rewarded video is playing and waits for FinishVideo.</summary>
	public bool IsVideoPlaying
	{
		get { return videoClosed != null; }
	}

	/// <summary>onClosed gets true only if the video was watched to the end.</summary>
	public void PlayVideo (Action<bool> onClosed)
	{
		Debug.Log ("AdNetwork: rewarded video playing");
		videoClosed = onClosed;
	}

	/// <summary>Stand-in only: the playing video closes, watched to the end or not.</summary>
	public void FinishVideo (bool watched)
	{
		Action<bool> closed = videoClosed;
		videoClosed = null;
		if (closed != null)
		{
			closed (watched);
		}
	}
}
