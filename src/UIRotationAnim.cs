/*
 * Spins the object about its z axis every frame, driven by the master time source.
 */
using UnityEngine;

public class UIRotationAnim : MonoBehaviour
{
	protected float zRotation;

	public bool clockwise = true;

	public float speed = 15f;

	protected float clockwiseFactor = -1f;

	private void Awake()
	{
		clockwiseFactor = clockwise ? -1f : 1f;
	}

	private void Update()
	{
		float deltaTime = TimeManager.Instance.MasterSource.DeltaTime;
		zRotation += deltaTime * clockwiseFactor;
		// Speed scales the accumulated time, so 2 s clockwise at speed 15 gives -30 degrees.
		base.transform.eulerAngles = Vector3.forward * zRotation * speed;
	}
}
