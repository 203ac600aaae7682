/*
 * Flag set of axes. The powers of two let axes combine, so X|Z is 5 and None is 0.
 */
using System;
using UnityEngine;

namespace LanvaTor.Client.Builder
{
	[Flags]
	internal enum Axis {
		None = 0,
		X = 1,
		Y = 2,
		Z = 4
	}
}
