/*
 * Checks that rounding to a given digit count rounds half up, for double and float.
 */
using Xunit;

namespace Opto32.Tests
{
	public class RoundingTests
	{
		[Fact]
		public void RoundsHalfUpToTheGivenDigits()
		{
			Assert.Equal(3.14, Module1.RoundToDigits(2, 3.14159));
			Assert.Equal(2.3f, Module1.RoundToDigits(1, 2.25f), 5);
		}
	}
}
