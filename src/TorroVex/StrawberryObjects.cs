/*
 * Groups ids in hundreds: bonuses from 0, ground 100, obstacles 200, effects 300, others 400.
 * Unnumbered members count up by one, so ObstacleJumpOn is 204.
 */
using UnityEngine;


namespace TorroVex
{
	public enum StrawberryObjects
	{
		BonusFruit = 0,
		BonusDoubleFruits,
		BonusButterfly,
		BonusCoin,
		BonusRainbow,
		BonusWateringCan,
		BonusStickerPack,
		
		Ground1 = 100,
		Ground2,
		Ground3,
		Ground4,
		
		ObstacleFlowerAnim = 200,
		ObstacleJumpOnAnim,
		ObstacleFallLeftAnim,
		ObstacleFallRightAnim,
		ObstacleJumpOn,
		
		FxBonusTaken = 300,
		FxDoubleBonus,
		FxBonusPackTaken,
		
		Butterflies = 400,
		BigButterfly,
		RainbowBridge,
		SpringFlower
	}
}
