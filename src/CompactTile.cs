/*
 * Holds one grid cell for path search: serialized map data (type, coordinates, map object) plus
 * per-search scores, list membership and parent link, and which actor occupies, reserves or leads
 * on it. Tiles compare by Fscore, lowest first.
 */
using System;
using UnityEngine;

[Serializable]
public class CompactTile : IComparable<CompactTile>
{
	public enum WhichList
	{
		None, Open, Closed
	}
 	
	public TileType type;
	public int x = -1;
	public int y = -1;
	
	public MapObject mapObject;
	
	/// <summary>
	/// Search bookkeeping and actor claims are skipped by serialization, so after loading they
	/// start at their defaults.
	/// </summary>
	[NonSerialized]
	public float Gscore;
	[NonSerialized]
	public float Hscore;
	[NonSerialized]
	public float Fscore;
	[NonSerialized]
	public WhichList whichList;
	[NonSerialized]
	public CompactTile parent;
	[NonSerialized]
	public int searchDirection; 
	[NonSerialized]
	public Actor occupiesMe;
	[NonSerialized]
	public Actor reservedBy;
	[NonSerialized]
	public Actor leader;
	
	[NonSerialized]
	public CompactTile[] nearTiles = new CompactTile[0];
	[NonSerialized]
	public float[] nearDists = new float[0];
	
	
	public CompactTile()
	{
		type = TileType.Floor;
	}
	
	public CompactTile(int x, int y, EditorTile et)
	{
		this.x = x;
		this.y = y;
		type = et.type;
		mapObject = et.mapObject;
	}
	
	public void RemoveActor(Actor actor)
	{
		if(leader == actor)
		{
			leader = null;
		}
		if(occupiesMe == actor)
		{
			occupiesMe = null;
		}
		if(reservedBy == actor)
		{
			reservedBy = null;
		}
	}
	
	/// <summary>
	/// Extra cost for an occupied tile is 50 plus 10 per recentBlocker, so recentBlocker 2 gives
	/// 70. A free tile costs 0.
	/// </summary>
	public float BlockValue()
	{
		if(occupiesMe == null)
			return 0;
		return 50 + occupiesMe.recentBlocker * 10;
	}
	
	public int CompareTo(CompactTile other)
	{
		if(Fscore < other.Fscore)
			return -1;
		if(Fscore > other.Fscore)
			return 1;
		return 0; 
	}
	
	/// <summary>
	/// Floor is always walkable; any other type is walkable only when it holds a Door.
	/// </summary>
	public bool IsNavigatable() {
		if(type == TileType.Floor)
		{
			return true;
		}
		else
		{
			if(mapObject == null)
			{
				return false;
			}
			if(mapObject is Door)
			{
				return true;
			}
			return false;			
		}
	}
}
