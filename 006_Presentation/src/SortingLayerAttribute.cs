/*
 * A field-only marker attribute with no members, for use by a Unity property drawer.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public sealed class SortingLayerAttribute : PropertyAttribute
{
}
