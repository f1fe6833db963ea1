/*
 * Declares attribute classes for serialized fields. Each one only stores its constructor
 * arguments, so any effect comes from the code that reads them. InspectorNameAttribute derives
 * from plain Attribute, while the others derive from Unity's PropertyAttribute.
 */
using UnityEngine;
using System;

public class ConditionalNullEqualsAttribute : PropertyAttribute
{
	public string condutionalProperty;
	public bool notEqual;

	/// <summary>
	/// Holds the other property's name as a string rather than a reference, so renaming that
	/// property leaves this value pointing at nothing.
	/// </summary>
	public ConditionalNullEqualsAttribute(string condutionalProperty, bool notEqual = false)
	{
		this.condutionalProperty = condutionalProperty;
		this.notEqual = notEqual;
	}
}

public class DeveloperFieldAttribute : PropertyAttribute {}

public class InspectorNameAttribute : Attribute
{
	public InspectorNameAttribute(string name) {
		this.name = name;
	}

	public string name {
		get; private set;
	}
}

public class LabelAttribute : PropertyAttribute
{
	public LabelAttribute(string name) {
		this.name = name;
	}

	public string name {
		get; private set;
	}
}

public class ReadOnlyAttribute : PropertyAttribute {}

/// <summary>
/// Both bounds are property names to be looked up later, not numeric limits.
/// </summary>
public class ReflectedRangeAttribute : PropertyAttribute
{
	public string minPropertyName;
	public string maxPropertyName;

	public ReflectedRangeAttribute(string minPropertyName, string maxPropertyName)
	{
		this.minPropertyName = minPropertyName;
		this.maxPropertyName = maxPropertyName;
	}
}
