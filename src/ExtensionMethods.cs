/*
 * Return a Vector3 copy with x or z replaced, leaving the original unchanged.
 */
using UnityEngine;

public static class ExtensionMethods
{
	public static Vector3 WithX(this Vector3 vector, float x)
	{
		vector.x = x;
		return vector;
	}

	public static Vector3 WithZ(this Vector3 vector, float z)
	{
		vector.z = z;
		return vector;
	}
}
