/*
 * Asset that pairs icon names with sprites; ValueItemCompetition picks the first entry matching a
 * condition's iconName.
 */
using System;
using UnityEngine;
 
[CreateAssetMenu(fileName = "CompetitionIconTable", menuName = "Competition Icon Table")]
public class CompetitionIconTable : ScriptableObject {
    [Serializable]
    public struct Item {
        public string name;
        public Sprite icon;
    }

    public Item[] items;
}
