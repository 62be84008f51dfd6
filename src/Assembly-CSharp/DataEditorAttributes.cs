/*
 * Attribute types that hold only data for marking members: translation keys, field names, value
 * ranges, presets and icon names. They carry no logic of their own, so any behaviour comes from
 * the code that reads them. DataEditorComponentControlButtons, DataEditorConditional and
 * DataEditorInverseConditional allow several instances on one target. The other types use the
 * default usage, which allows one instance per target.
 */
using System;

public class DataEditorComponent : Attribute
{
	/// <summary>
	/// The second parameter is accepted but not stored.
	/// </summary>
	public DataEditorComponent(string nameTranslationString, bool _ = false)
	{
		this.nameTranslationString = nameTranslationString;
	}

	public string nameTranslationString;
}

public class DataEditorScrollbar : Attribute
{
	public DataEditorScrollbar()
	{
	}
}

[AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
public class DataEditorComponentControlButtons : Attribute
{
	public DataEditorComponentControlButtons(string[] methodNames, string[] iconNames)
	{
		this.methodNames = methodNames;
		this.iconNames = iconNames;
	}

	public string[] methodNames;

	public string[] iconNames;
}

[AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
public class DataEditorConditional : Attribute
{
	/// <summary>
	/// requiredValueForVisibility is an object, so it can hold any value type the named field uses.
	/// </summary>
	public DataEditorConditional(string fieldName, object requiredValueForVisibility)
	{
		this.fieldName = fieldName;
		this.requiredValueForVisibility = requiredValueForVisibility;
	}

	public string fieldName;

	public object requiredValueForVisibility;
}

[AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
public class DataEditorInverseConditional : Attribute
{
	public DataEditorInverseConditional(string fieldName, object requiredValueForInvisibility)
	{
		this.fieldName = fieldName;
		this.requiredValueForInvisibility = requiredValueForInvisibility;
	}

	public string fieldName;

	public object requiredValueForInvisibility;
}

public class DataEditorToggle : Attribute
{
	public DataEditorToggle(string nameTranslationString)
	{
		this.nameTranslationString = nameTranslationString;
	}

	public string nameTranslationString;
}

public class DataEditorToggleArray : Attribute
{
	public DataEditorToggleArray(string[] fieldNames, string[] iconNames)
	{
		this.fieldNames = fieldNames;
		this.iconNames = iconNames;
	}

	public string[] fieldNames;

	public string[] iconNames;
}

public class DataEditorSlider : Attribute
{
	/// <summary>
	/// Forwards to the full constructor. A true step sets wholeNumbers, so ("k", 0, 10, false,
	/// true) stores wholeNumbers as true. divideByTen and zeroIsInfinite are false, showNumbers is
	/// true, and a null snapValues becomes an empty array, so presets is not null on this path.
	/// </summary>
	public DataEditorSlider(string nameTranslationString, float min, float max, bool wholeNumbers = false, bool step = false, float[] snapValues = null) : this(nameTranslationString, min, max, wholeNumbers || step, false, true, false, snapValues ?? new float[0]) { }

	/// <summary>
	/// presets is a params array, so trailing floats after zeroIsInfinite are collected into it.
	/// </summary>
	public DataEditorSlider(string nameTranslationString, float min, float max, bool wholeNumbers = false, bool divideByTen = false, bool showNumbers = true, bool zeroIsInfinite = false, params float[] presets)
	{
		this.nameTranslationString = nameTranslationString;
		this.min = min;
		this.max = max;
		this.wholeNumbers = wholeNumbers;
		this.divideByTen = divideByTen;
		this.showNumbers = showNumbers;
		this.zeroIsInfinite = zeroIsInfinite;
		this.presets = presets;
	}

	public string nameTranslationString;

	public float min;

	public float max;

	public bool wholeNumbers;

	public bool divideByTen;

	public bool showNumbers;

	public bool zeroIsInfinite;

	public float[] presets;
}

public class DataEditorDropdown : Attribute
{
	public DataEditorDropdown(string nameTranslationString, params string[] itemTranslationStrings)
	{
		this.nameTranslationString = nameTranslationString;
		this.itemTranslationStrings = itemTranslationStrings;
	}

	public string nameTranslationString;

	public string[] itemTranslationStrings;
}

public class DataEditorStringDropdown : Attribute
{
	public DataEditorStringDropdown(string nameTranslationString)
	{
		this.nameTranslationString = nameTranslationString;
	}

	public string nameTranslationString;
}

public class DataEditorInputField : Attribute
{
	public DataEditorInputField(string nameTranslationString)
	{
		this.nameTranslationString = nameTranslationString;
	}

	public string nameTranslationString;
}

public class DataEditorButton : Attribute
{
	public DataEditorButton(string nameTranslationString)
	{
		this.nameTranslationString = nameTranslationString;
	}

	public string nameTranslationString;
}

public class DataEditorStringDisplay : Attribute
{
	public DataEditorStringDisplay(string displayString)
	{
		// The constructor argument is stored under the field name displayTranslationString.
		this.displayTranslationString = displayString;
	}

	public string displayTranslationString;
}

public class DataEditorItemReference : Attribute
{
}

public class DataEditorItemDataReference : Attribute
{
	public DataEditorItemDataReference(string sectionTranslationString)
	{
		this.sectionTranslationString = sectionTranslationString;
	}

	public string sectionTranslationString;
}
