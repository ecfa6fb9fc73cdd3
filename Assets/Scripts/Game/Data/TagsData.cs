/*
 * Editor-created asset holding one TagData per named field, and mapping between a tag asset and
 * its field name by reflection. GetName and GetTag scan the public TagData fields, so a newly
 * added TagData field is reachable by name without other changes.
 */
using UnityEngine;
using System.Reflection;

[CreateAssetMenu( fileName = "Tags", menuName = "Tag/Tags" )]
public class TagsData : ScriptableObject
{
	public TagData Capital;
	public TagData University;
	public TagData Industrial;
	public TagData Tourism;
	public TagData Sport;
	public TagData Airport;
	public TagData Residental;
	public TagData Winter;
	public TagData Port;

	public string GetName(TagData tag)
	{
		foreach ( var fieldInfo in typeof(TagsData).GetFields() )
		{
			// GetValue returns object, so == compares references; the first matching field wins.
			if ( fieldInfo.FieldType == typeof(TagData) && fieldInfo.GetValue(this) == tag )
			{
				return fieldInfo.Name;
			}
		}

		// Empty string when the tag sits in no field.
		return "";
	}

	public TagData GetTag( string name )
	{
		foreach ( var fieldInfo in typeof(TagsData).GetFields() )
		{
			if ( fieldInfo.FieldType == typeof(TagData) && fieldInfo.Name == name )
			{
				return (TagData)fieldInfo.GetValue( this );
			}
		}

		return null;
	}
}
