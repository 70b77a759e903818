using UnityEngine;

/// <summary>
/// An obstacle; its colliders are its children (or itself) on a layer of the player's obstaclesMask. A
/// front contact is a crash unless one of validEvadeMoves began at most 0.15 s before it and the contact
/// lasts no longer than evadeTime (see StrawberryPlayer).
/// </summary>
[AddComponentMenu("TorroVex/Obstacles/StrawberryObstacle")]
public class StrawberryObstacle : MonoBehaviour
{
	public StrawberryCharacter.Evade[] validEvadeMoves;
	public float evadeTime = 0.15f;
}
