/*
 * Bit flags that mark a block's walls, obstacles and ramps per lane, its bonuses, and level bits.
 */
using UnityEngine;
using System;

namespace TorroVex
{
	[FlagsAttribute]
	public enum StrawberryBlockFlags
	{
		/// <summary>
		/// Relax is bit 0, value 1, so no member is zero and an empty value has no name.
		/// </summary>
		Relax				= (1<<0),
		BeginWallLeft		= (1<<1),
	    BeginWallCenter		= (1<<2),
	    BeginWallRight		= (1<<3),
	    EndWallLeft			= (1<<4),
	    EndWallCenter		= (1<<5),
	    EndWallRight		= (1<<6),
	    ObstacleOnLeft			= (1<<7),
	    ObstacleOnCenter		= (1<<8),
	    ObstacleOnRight			= (1<<9),
		BonusX2					= (1<<10),
		BeginRampLeft			= (1<<11),
	    BeginRampCenter			= (1<<12),
	    BeginRampRight			= (1<<13),
		BonusButterfly		    = (1<<14),
	    BonusRainbow		    = (1<<15),
	    BonusWateringCan	    = (1<<16),
	    BonusStickerPack	    = (1<<17),
		/// <summary>
		/// LEVEL_1 is bit 18 (262144) and LEVEL_6 is bit 23 (8388608). Bits 19 to 22 have no named
		/// members.
		/// </summary>
		LEVEL_1					= (1<<18),
		LEVEL_6					= (1<<23)
	}
}
