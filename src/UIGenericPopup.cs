using UnityEngine;

// This script is the code for a Generic Popup with rays behind it and a text
[AddComponentMenu("TorroVex/UI/UIGenericPopup")]
public class UIGenericPopup : MonoBehaviour
{
		public UITextField tfTitle;
		public string titleTextCode;
		public UITextField tfDescription;
		public string descrTextCode;
		
		public Transform Rays;
		
		protected float raysZRotation = 0.00f;
	
		//A rotation is necesary to rotate all the rays
		public void UpdateRays(){
			float deltaTime = TimeManager.Instance.MasterSource.DeltaTime;
			float totalTime = TimeManager.Instance.MasterSource.TotalTime;
			
			// Turns the rays 15 degrees per second clockwise; at 60 frames per second that is 0.25
			// degrees each frame.
			raysZRotation -= deltaTime * 15;
			
			Rays.transform.eulerAngles = new Vector3(0,0,raysZRotation);
		}
		
		/// <summary>
		/// Text is looked up again on each enable, so the text codes can be changed while the popup
		/// is hidden.
		/// </summary>
		void OnEnable () {
			if( null != tfTitle ) {
				tfTitle.text = StrawberryDataLoader.Instance.GetLocaleString( titleTextCode );
			}
			if( null != tfDescription ) {
				tfDescription.text = StrawberryDataLoader.Instance.GetLocaleString( descrTextCode );
			}
		}
		
		void Update () {
			if( null != Rays ) {
				UpdateRays();
			}
		}
		
		// This function makes the popup disappear when someone touches it
		void Signal_OnTapToCloseRelease( UIButton button ) {
			UIRoot.Instance.GetComponent<StrawberryInterfaceSounds>().PlayClick();
			UIManager.Instance.PopPopup();
		}
		
		//Androi back button functionality
		private void OnAndroidBackButtonRelease(){
			UIRoot.Instance.GetComponent<StrawberryInterfaceSounds>().PlayClick();
			UIManager.Instance.PopPopup();
		}
}
