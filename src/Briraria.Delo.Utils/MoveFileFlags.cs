/*
 * Bit flags for moving a file; the values are powers of two, so they combine with bitwise OR.
 */
using System;

namespace Briraria.Delo.Utils
{
	[Flags]
	enum MoveFileFlags
	{
		None = 0,
		ReplaceExisting = 1,
		CopyAllowed = 2,
		DelayUntilReboot = 4,
		WriteThrough = 8,
		CreateHardlink = 16,
		FailIfNotTrackable = 32
	}
}
