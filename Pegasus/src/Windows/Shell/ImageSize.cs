/*
 * Image sizes numbered from 0 for SMALL up to 4 for JUMBO.
 */
using System.Windows.Forms;

namespace Pegasus.Windows.Shell
{
	public enum ImageSize
	{
		SMALL = 0,
		MEDIUM = 1,
		LARGE = 2,
		EXTRA_LARGE = 3,
		JUMBO = 4,
	}
}
