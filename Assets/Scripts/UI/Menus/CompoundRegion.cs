/*
 * An asset that lists region names, each paired with further region names grouped under it.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "CompoundRegion", menuName = "Compound Region")]
public class CompoundRegion : ScriptableObject
{
	[Serializable]
	public struct Region
	{
		public string region;
		public string[] AdditionalRegions; // additional Regions
	}

	public Region[] region;
}
