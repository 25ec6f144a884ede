using UnityEngine;

/// <summary>
/// Marks a field as shown but not editable in the inspector; it changes nothing at run time.
/// </summary>
public class ReadOnlyAttribute : PropertyAttribute
{
}
