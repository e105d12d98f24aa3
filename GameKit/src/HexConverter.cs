/*
 * Turns a hex string into a Color by reading up to four two-digit channels.
 */
using System.Globalization;
using UnityEngine;

public static class HexConverter
{
	/// <summary>"RRGGBB" or "RRGGBBAA", with or without '#'.</summary>
	public static Color HexToColor(string hex)
	{
		hex = hex.TrimStart('#');
		float[] c = { 1f, 1f, 1f, 1f };
		// Channels the string leaves out stay at 1, so "#FF0000" gives opaque red.
		for (int i = 0; i * 2 < hex.Length && i < 4; i++)
		{
			c[i] = int.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber) / 255f;
		}
		return new Color(c[0], c[1], c[2], c[3]);
	}
}
