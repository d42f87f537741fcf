// The streak camera object: construction of the 28-byte block GetCamera allocates, and the
// sweep-unit records it holds.
internal partial class Module1
{
	internal static unsafe Velsalor.StreakCamera* s_pGlobalStreakCamera;

	/// <summary>
	/// Builds the camera on a zeroed 28-byte block. The sweep-unit vector at +4 gets its aux
	/// container (a 4-byte block pointing back at the vector, as the iterators expect), then one
	/// slot per unit number up to the highest unit the camera reports: slot n-1 holds unit n, a
	/// 12-byte SweepUnitData with the type at +4 and the identifier at +8, or null when unit n is
	/// missing. No unit gives an empty vector.
	/// </summary>
	internal static unsafe Velsalor.StreakCamera* ConstructStreakCamera(Velsalor.StreakCamera* self)
	{
		*(int*)self = 0;
		byte* units = (byte*)self + 4;
		void* aux = @new(4u);
		*(int*)aux = (int)units;
		*(int*)units = (int)aux;
		*(int*)((byte*)self + 16) = 0;
		*(int*)((byte*)self + 20) = 0;
		*(int*)((byte*)self + 24) = 0;
		bool first = OptoCameraIsSweepUnit1Available(true);
		bool second = OptoCameraIsSweepUnit2Available(true);
		uint count = second ? 2u : (first ? 1u : 0u);
		if (count != 0)
		{
			int storage = (int)@new(count * 4);
			*(int*)((byte*)self + 16) = storage;
			*(int*)((byte*)self + 20) = storage;
			*(int*)((byte*)self + 24) = storage + (int)(count * 4);
			for (ushort unit = 1; unit <= count; unit++)
			{
				Velsalor.SweepUnitData* data = null;
				if (unit == 1 ? first : second)
				{
					data = (Velsalor.SweepUnitData*)@new(12u);
					OptoCameraGetUnitType(unit, (int*)((byte*)data + 4), true);
					OptoCameraGetSweepUnitIdentifier(unit, (int*)((byte*)data + 8), true);
				}
				int end = *(int*)((byte*)self + 20);
				*(int*)end = (int)data;
				*(int*)((byte*)self + 20) = end + 4;
			}
		}
		return self;
	}

	/// <summary>
	/// A sweep-unit record owns nothing; ReleaseSweepUnit frees the block itself when asked.
	/// </summary>
	internal static unsafe void DestructSweepUnit(Velsalor.SweepUnitData* unit)
	{
	}

	/// <summary>The camera the start linked, kept in the app at +6420.</summary>
	internal static unsafe Velsalor.StreakCamera* GetStreakCamera(COpto32App* app)
	{
		return (Velsalor.StreakCamera*)*(int*)((byte*)app + 6420);
	}
}
