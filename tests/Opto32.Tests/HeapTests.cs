using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Opto32.Tests
{
	public unsafe class HeapTests
	{
		[Fact]
		public void ObjectKeptInFourByteSlotReadsBackAsSameObject()
		{
			int* slot = (int*)Module1.@new(4u);
			byte* obj = (byte*)Module1.@new(28u);
			obj[27] = 0x5A;
			*slot = (int)obj;
			byte* back = (byte*)*(int*)slot;
			Assert.True(back == obj);
			Assert.Equal(0x5A, back[27]);
			Module1.delete(obj);
			byte* again = (byte*)Module1.@new(28u);
			Assert.True(again == obj);
			Assert.Equal(0, again[27]);
		}
	}
}
