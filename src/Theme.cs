/*
 * Serializable check and rock colors plus tree and rock prefabs for one theme.
 */
using UnityEngine;

[System.Serializable]
public class Theme
{
	public string name;
	public Color32 colorCheckA;
	public Color32 colorCheckB;
	public Color32 colorRock;

	public GameObject[] trees;
	public GameObject[] rocks;
}
