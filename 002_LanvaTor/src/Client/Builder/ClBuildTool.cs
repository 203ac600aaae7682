/*
 * Names the builder tools and a separate set of view modes; both start with None.
 */
using UnityEngine;

namespace LanvaTor.Client.Builder
{
	public enum Tool
	{
		None,
		Position,
		Rotate,
		Scale,
		View
	}

	public enum ViewTool
	{
		None,
		Orbit,
		Pan,
		Dolly,
		Look
	}
}
