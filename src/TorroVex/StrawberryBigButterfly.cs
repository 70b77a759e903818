/*
 * A pooled butterfly that rides under the player. Its horizontal position follows the player's
 * rigidbody, its height comes from the animator's root motion, and evade events tilt it briefly.
 * Animation events reveal it and start its looping sound and the music fade. Jumping off starts a
 * one-second volume fade and the End state. When the End clip completes, the object frees itself
 * back to its pool.
 */
using UnityEngine;

namespace TorroVex
{
	[AddComponentMenu("TorroVex/Misc/StrawberryBigButterfly")]
	[RequireComponent(typeof(AudioSource))]
	public class StrawberryBigButterfly : MonoBehaviour
	{
		/// <summary>
		/// Hashes are compared with the animator's current state nameHash, so renaming these states
		/// in the controller breaks the end-of-clip check in Update.
		/// </summary>
		public static int startState = Animator.StringToHash("Base Layer.Start");
		public static int loopState = Animator.StringToHash("Base Layer.Loop");
		public static int endState = Animator.StringToHash("Base Layer.End");
		
		public static int playerJumpsOffTrigger = Animator.StringToHash("PlayerJumpsOffTrigger");
		
		public float yMultiplier = 1f;
		
		public void OnQuitGame()
		{
			SoundsManager.Instance.StopSource(audioSource);
			poolObject.PoolCollection.Free(poolObject);
		}
		
		protected Animator animator;
		protected StrawberryPlayer player;
		protected StrawberryPoolObject poolObject;
		
		protected float startEvadeTime = 0f;
		protected int evadeLeftOrRight = 0;
		
		protected AudioSource audioSource;
		protected float prevVolume;
		protected float fadeOutTime = -1f;
		
		private void Awake() 
		{
			animator = gameObject.GetComponent<Animator>();
			poolObject = gameObject.GetComponent<StrawberryPoolObject>();

			audioSource = gameObject.GetComponent<AudioSource>();
			prevVolume = audioSource.volume;
		}
		
		private void Start() 
		{
			player = GameObject.FindGameObjectWithTag("Player").GetComponent<StrawberryPlayer>();
		}

		/// <summary>
		/// Runs again each time the pooled object is reused. It clears any trigger left from the
		/// last run and restarts at Start with the renderer hidden until ShowGraphicsEvent.
		/// </summary>
		private void OnEnable()
		{
			animator.ResetTrigger(playerJumpsOffTrigger);
			animator.Play(startState);
			gameObject.GetComponentInChildren<Renderer>().enabled = false;
			
			startEvadeTime = 0f;
			evadeLeftOrRight = 0;
		}
		
		
		private void FixedUpdate() 
		{
			// Aims at where the player will be after the next physics step, so the butterfly does
			// not lag one step behind. The y value is kept and left to the root motion added in
			// LateUpdate.
			Vector3 position = player.rigidbody.position + player.rigidbody.velocity * Time.fixedDeltaTime;
			
			position.y = transform.position.y;
			
			transform.position = position;
		}
		
		private void Update()
		{
			switch(evadeLeftOrRight)
			{
				// Both directions share one 0.4 s tilt. For the first 0.2 s the easing gets start
				// 0 and change maxTilt, then start maxTilt and change -maxTilt. For example,
				// evading right (1) gives maxTilt -12°, and evading left gives +12°.
				case -1:
				case 1:
				{
					float now = TimeManager.Instance.MasterSource.TotalTime;
					float diff = now - startEvadeTime;
					
					// Once 0.4 s has passed, the tilt ends and the rotation snaps back to
					// identity.
					if(diff >= 0.4f)
					{
						evadeLeftOrRight = 0;
						
						transform.rotation = Quaternion.identity;
					}
					else
					{
						float maxTilt = -12f * evadeLeftOrRight;
						
						float tilt = diff <= 0.2f ? DALTETEC.Math.DALTETECEasing.EaseInQuad(diff, 0f, maxTilt, 0.2f) :
													DALTETEC.Math.DALTETECEasing.EaseOutQuad(diff - 0.2f, maxTilt, -maxTilt, 0.2f);
						
						transform.rotation = Quaternion.AngleAxis(tilt, Vector3.forward);
					}
				} 
				break;
			}
			
			AnimatorStateInfo stateBase = animator.GetCurrentAnimatorStateInfo(0);
			// normalizedTime >= 1 means the End clip has played through once; only then is the
			// object returned to the pool.
			if(stateBase.nameHash == endState && stateBase.normalizedTime >= 1f)
			{
				poolObject.PoolCollection.Free(poolObject);
			}
		}
		
		private void LateUpdate() 
		{
			// Root motion is applied by hand, and only its vertical part is scaled. With
			// yMultiplier 2, an animation rise of 0.1 moves the butterfly up 0.2.
			Vector3 delta = animator.deltaPosition;
			delta.y *= yMultiplier;
			transform.position += delta;

			TimeSource timeSource = TimeManager.Instance.MasterSource;
			// While master time is paused or stopped, the sound fade is not advanced.
			if (timeSource.IsPaused || timeSource.TimeMultiplier < float.Epsilon)
			{
				return;
			}

			if (fadeOutTime > 0f)
			{
				// The fade passes prevVolume as start and -prevVolume as change over 1 s, so the
				// volume heads to zero. After more than 1 s the source is stopped, and fadeOutTime
				// goes back to -1 so this branch stops running.
				float diff = timeSource.TotalTime - fadeOutTime;
				if (diff > 1f)
				{
					SoundsManager.Instance.StopSource(audioSource);
					fadeOutTime = -1f;
				}
				else
				{
					audioSource.volume = DALTETEC.Math.DALTETECEasing.EaseNone(diff, prevVolume, -prevVolume, 1f);
				}
			}
		}

		// Animation methods
		private void ShowGraphicsEvent()
		{
			gameObject.GetComponentInChildren<Renderer>().enabled = true;

			// Cancels any fade still running from an earlier ride and restores the volume saved in
			// Awake before playing.
			fadeOutTime = -1f;

			audioSource.volume = prevVolume;
			SoundsManager.Instance.PlaySource(audioSource);
			StrawberryGame.Instance.gameObject.GetComponent<StrawberryIngameSounds>().FadeIngameMusic(0.3f, 1f);

		}
		
		private void PlayerJumpsOnButterflyEvent()
		{ 
			player.gameObject.SendMessage("OnJumpsOnButterfly");
		}
		
		private void OnPlayerJumpsOffButterfly()
		{
			// Marks the fade start that LateUpdate measures from.
			fadeOutTime = TimeManager.Instance.MasterSource.TotalTime;
			
			animator.SetTrigger(playerJumpsOffTrigger);
			StrawberryGame.Instance.gameObject.GetComponent<StrawberryIngameSounds>().FadeIngameMusic(1f, 1f);
		}
		
		private void OnEvadeLeft()
		{
			evadeLeftOrRight = -1;
			startEvadeTime = TimeManager.Instance.MasterSource.TotalTime;
		}
		
		private void OnEvadeRight()
		{
			evadeLeftOrRight = 1;
			startEvadeTime = TimeManager.Instance.MasterSource.TotalTime;
		}
	}
}
