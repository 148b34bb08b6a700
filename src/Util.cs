/*
 * Defines a grid cell holding its ground position, occupant, type and energy, sortable by ground
 * height. Also defines a fixed pool of pre-made inactive objects, handed out as the first inactive
 * one.
 */
using System;
using UnityEngine;

public class Cell : System.IComparable
{
	public enum eType
	{
		Null = 0,
		Sapling = 1,
		Tree = 2,
		Totem = 3,
		Player = 4,
		Rock = 5,
		Hound = 6,
		Watchman = 7,
		Hunter = 8,
		Cairn = 9,
		Obelisk = 10,
		fxThresholdRipple = 11,

		NumTypes = 12,
	}

	public void Init()
	{
		flat = true;
		// The ground sits 100 units below the origin until SetGroundPos is called.
		groundPos = Vector3.down * 100f;
		occupier = null;
		type = Cell.eType.Null;
		energy = 0f;
		touchedTicker = 0;
	}

	public void Flush()
	{
		if (occupier != null)
		{
			// The occupier is deactivated, not destroyed, and an inactive object is what
			// Pool.FindUnused counts as free.
			occupier.SetActive(false);
			occupier = null;
		}

		type = Cell.eType.Null;
		energy = 0f;
		touchedTicker = 0;
	}

	public bool flat;

	int System.IComparable.CompareTo(System.Object other)
	{
		// Cells sort by ground height in ascending order, lowest first.
		if (groundPos.y < ((Cell)other).groundPos.y) return -1;
		if (groundPos.y > ((Cell)other).groundPos.y) return 1;
		return 0;
	}

	public void SetGroundPos(Vector3 pos)
	{
		groundPos = pos;
	}

	public Vector3 GetGroundPos()
	{
		return groundPos;
	}

	Vector3 groundPos;
	
	public short touchedTicker;
	public float energy;
	public UnityEngine.GameObject occupier;
	public eType type;
}

public class Pool
{
	public Pool(int capacity, GameObject template)
	{
		Init(capacity, template);
	}

	public void Init(int capacity, GameObject template)
	{
		poolArray = new GameObject[capacity];
		for (int i = 0; i < poolArray.Length; i++)
		{
			poolArray[i] = GameObject.Instantiate(template);
			poolArray[i].SetActive(false);
		}
	}

	/// <summary>
	/// Returns null once every pooled object is active, so callers must check for null.
	/// </summary>
	public GameObject FindUnused()
	{
		for (int i = 0; i < poolArray.Length; i++)
		{
			if (poolArray[i].activeSelf == false)
			{
				return poolArray[i];
			}
		}

		Debug.LogError("Pool exhausted!");
		return null;
	}

	GameObject[] poolArray;

}
