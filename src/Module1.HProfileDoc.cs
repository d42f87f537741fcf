/*
 * Static helpers over raw 32-bit memory layouts, where pointers are stored as ints and fields are
 * read at fixed byte offsets. They cover five areas: overflow-guarded Euclidean norms, a damped
 * Newton fit of positions against a degree-6 polynomial, and a Gaussian model driven by lm_lmdif;
 * a vector of 28-byte records with reserve, destroy and free helpers; a frame-rate counter and
 * grid-point accessors; creation of the document and view objects; and peak analysis of an int
 * sample array. View and document share state through the document pointer at view+84, the markers
 * at view+124/126 and the origin at document+92. SetDefaultControl fills the lm_control_type block
 * that RunLevenbergMarquardt later reads.
 */
#pragma warning disable CS0169, CS0649, CS8500
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
internal partial class Module1
{
	/// <summary>
	/// Sums squares in three bands so nothing overflows or underflows: values between 1E-160 and
	/// giant are squared directly, and larger or smaller ones are summed as squares relative to the
	/// largest value seen in their band. For x = {3, 4}, both fall in the middle band, midSum = 25,
	/// and the midSum path returns Math.Sqrt(1 * 25) = 5.
	/// </summary>
	internal unsafe static double ScaledEuclideanNorm(Equi* a, int n, double* x)
	{
		double largeSum = 0.0;
		double midSum = 0.0;
		double smallSum = 0.0;
		double largeMax = 0.0;
		double smallMax = 0.0;
		// Each middle value is below 1E+150/n, so n of their squares stay below 1E+300. With n = 0
		// the loop never runs and the result is 0.
		double giant = 1E+150 / (double)n;
		for (int i = 0; i < n; i++)
		{
			double value = Math.Abs(*(double*)(i * 8 + (nint)x));
			double ratio;
			if (value > 1E-160)
			{
				if (value < giant)
				{
					midSum = value * value + midSum;
				}
				else if (value > largeMax)
				{
					// A new band maximum rescales the old sum by (old/new)² and adds 1 for itself.
					// With largeMax 2E150, largeSum 1 and value 4E150: ratio 0.5, largeSum 1.25,
					// norm 4E150·√1.25.
					ratio = largeMax / value;
					largeSum = ratio * largeSum * ratio + 1.0;
					largeMax = value;
				}
				else
				{
					ratio = value / largeMax;
					largeSum = ratio * ratio + largeSum;
				}
			}
			else if (value > smallMax)
			{
				ratio = smallMax / value;
				smallSum = ratio * smallSum * ratio + 1.0;
				smallMax = value;
			}
			else if (value != 0.0)
			{
				// Only reached for a nonzero value at or below smallMax, so the ratio is at most
				// 1. Testing for zero avoids 0/0 while smallMax is still 0. A NaN entry lands here
				// and makes smallSum NaN.
				ratio = value / smallMax;
				smallSum = ratio * ratio + smallSum;
			}
		}
		// When any large value exists, middle terms are rescaled by largeMax² and the tiny band is
		// dropped as negligible.
		if (largeSum != 0.0)
		{
			return Math.Sqrt(midSum / largeMax / largeMax + largeSum) * largeMax;
		}
		if (midSum != 0.0)
		{
			// Middle and tiny bands are combined by factoring out either midSum or smallMax. Both
			// lines equal Math.Sqrt(midSum + smallMax²·smallSum).
			if (midSum >= smallMax)
			{
				return Math.Sqrt((smallMax * smallSum * (smallMax / midSum) + 1.0) * midSum);
			}
			return Math.Sqrt((midSum / smallMax + smallMax * smallSum) * smallMax);
		}
		// Only tiny or zero values were seen.
		return Math.Sqrt(smallSum) * smallMax;
	}

	/// <summary>
	/// Forwards to FitPeakPositionsCore and discards its status, so a 1004 failure is not visible
	/// to the caller.
	/// </summary>
	internal unsafe static void FitPeakPositions(Equi* a, double* par, double* xd, double* xu, int width)
	{
		FitPeakPositionsCore(a, par, xd, xu, width);
	}

	/// <summary>
	/// Refines each xd[i], starting from xu[i], by a damped Newton-style iteration so that Σ Math.Pow(x
	/// − par[0], k)·par[k] for k = 0..6 meets the target xu[i]. par must hold at least 7 values.
	/// Returns 1004 as soon as one entry fails to settle within 500 steps. Entries already refined
	/// stay updated, and later ones keep their start value.
	/// </summary>
	internal unsafe static int FitPeakPositionsCore(Equi* a, double* par, double* xd, double* xu, int m_dat)
	{
		for (int i = 0; i < m_dat; i++)
		{
			xd[i] = xu[i];
		}
		// previous carries over between entries. An entry whose start value lies within 0.01 of
		// the last value saved from the earlier entry (0 for the first) is not iterated and keeps
		// xu[index].
		double previous = 0.0;
		for (int index = 0; index < m_dat; index++)
		{
			double* position = xd + index;
			int iterations = 0;
			if (Math.Abs(*position - previous) > 0.01)
			{
				while (iterations < 500)
				{
					previous = *position;
					double value = 0.0;
					// The k = 0 term adds par[0] itself, because Math.Pow(offset, 0) is 1, so
					// par[0] is both the centre and the constant coefficient.
					double offset = *position - *par;
					for (int k = 0; k < 7; k++)
					{
						value = Math.Pow(offset, k) * *(double*)(k * 8 + (nint)par) + value;
					}
					value -= *(double*)(index * 8 + (nint)xu);
					// slope is the polynomial's derivative in x. The update that follows takes
					// half a Newton step. A zero slope makes the step infinite or NaN, and a NaN
					// difference ends the loop at the convergence check.
					double slope = 0.0;
					for (int k = 1; k < 7; k++)
					{
						// Term k weights par[k] by k and by Math.Pow(offset, k − 1).
						slope = Math.Pow(offset, k - 1) * (double)k * *(double*)(k * 8 + (nint)par) + slope;
					}
					*position -= value / slope * 0.5;
					iterations++;
					// Called once per step; its result is ignored.
					ReportIteration(a, 1);
					if (!(Math.Abs(*position - previous) > 0.01))
					{
						break;
					}
				}
				// The counter reaches 500 both when the loop runs out and when the 500th step
				// settles, so both cases return 1004.
				if (iterations == 500)
				{
					return 1004;
				}
			}
		}
		return 0;
	}

	/// <summary>
	/// Returns 1 and reads neither argument.
	/// </summary>
	internal unsafe static int ReportIteration(Equi* a, ushort wTime)
	{
		return 1;
	}

	/// <summary>
	/// Hands the message to the Win32 ANSI DispatchMessageA and returns its result.
	/// </summary>
	internal unsafe static int DispatchMessage(tagMSG* lpMsg)
	{
		return DispatchMessageA(lpMsg);
	}

	/// <summary>
	/// Stores the 64-bit time value in the first 8 bytes of the CTime.
	/// </summary>
	internal unsafe static ATL.CTime* SetTime(ATL.CTime* a, long time)
	{
		*(long*)a = time;
		return a;
	}

	/// <summary>
	/// _time64(null) gives the current time in seconds since the epoch.
	/// </summary>
	internal unsafe static ATL.CTime* CaptureCurrentTime(ATL.CTime* a)
	{
		*(long*)a = _time64(null);
		return a;
	}

	/// <summary>
	/// Begin is at +12 and end at +16; their byte difference divided by 28 is the record count, so
	/// 56 bytes give 2.
	/// </summary>
	internal unsafe static uint GetCount(std.ElementVector* vector)
	{
		return (uint)((*(int*)((nint)vector + 16) - *(int*)((nint)vector + 12)) / 28);
	}

	/// <summary>
	/// Frees the block whose address AllocateControlBlock stores in the first word.
	/// </summary>
	internal unsafe static void ReleaseHandle(std.StringControlBlock* a)
	{
		delete((void*)*(int*)a);
	}

	/// <summary>
	/// Clears begin +12, end +16 and capacity end +20 before anything else, so a zero request
	/// returns false with an empty vector. 153391689 × 28 = 4294967292, the largest record count
	/// whose byte size fits in 32 bits. For capacity 10, begin = end = buffer and the capacity end
	/// is buffer + 280.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ReserveCapacity(std.ElementVector* vector, uint _Capacity)
	{
		*(int*)((nint)vector + 12) = 0;
		*(int*)((nint)vector + 16) = 0;
		*(int*)((nint)vector + 20) = 0;
		if (_Capacity == 0)
		{
			return false;
		}
		// Same limit as GetMaxSize; larger requests are passed to ThrowLengthError.
		if (153391689u < _Capacity)
		{
			ThrowLengthError();
		}
		std.RecordBuffer* buffer = AllocateElements((std.ElementHolder*)((nint)vector + 8), _Capacity);
		*(int*)((nint)vector + 12) = (int)buffer;
		*(int*)((nint)vector + 16) = (int)buffer;
		*(int*)((nint)vector + 20) = (int)((int)_Capacity * 28 + (nint)buffer);
		return true;
	}

	/// <summary>
	/// Destroys each 28-byte element with DestroyRecord, frees the buffer and clears all three pointers, so a
	/// second call finds begin 0 and does nothing.
	/// </summary>
	internal unsafe static void ReleaseStorage(std.ElementVector* vector)
	{
		uint first = (uint)(*(int*)((nint)vector + 12));
		if (first != 0)
		{
			std.RecordBuffer* last = (std.RecordBuffer*)*(int*)((nint)vector + 16);
			std.RecordBuffer* item = (std.RecordBuffer*)first;
			// Only the records in [begin, end) are destroyed; the space between end and the
			// capacity end holds no constructed records.
			if (item != last)
			{
				do
				{
					DestroyRecord(item);
					item = (std.RecordBuffer*)((nint)item + 28);
				}
				while (item != last);
			}
			delete((void*)*(int*)((nint)vector + 12));
		}
		*(int*)((nint)vector + 12) = 0;
		*(int*)((nint)vector + 16) = 0;
		*(int*)((nint)vector + 20) = 0;
	}

	/// <summary>
	/// Allocates a 4-byte block holding a back-pointer to a and writes its address into a's first
	/// word; a null allocation writes 0. The finally clause frees the block only if the body did
	/// not reach constructed = true.
	/// </summary>
	internal unsafe static std.StringControlBlock* AllocateControlBlock(std.StringControlBlock* a, std.ElementHolder* _Al)
	{
		void* ptr = @new(4u);
		std._Aux_cont* result;
		bool constructed = false;
		try
		{
			if (ptr != null)
			{
				*(int*)ptr = (int)a;
				result = (std._Aux_cont*)ptr;
			}
			else
			{
				result = null;
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete(ptr, ptr);
			}
		}
		*(int*)a = (int)result;
		return a;
	}

	/// <summary>
	/// Frees the block whose address AllocateBlockHolder writes into the first word.
	/// </summary>
	internal unsafe static void ReleaseHolder(std.StringBlockHolder* a)
	{
		delete((void*)*(int*)a);
	}

	internal unsafe static std.ElementHolder* GetAllocator(std.ElementHolder* a)
	{
		return a;
	}

	/// <summary>
	/// Returns a unchanged; nothing is copied from other.
	/// </summary>
	[SpecialName]
	internal unsafe static std.ElementHolder* AssignAllocator(std.ElementHolder* a, std.ElementHolder* other)
	{
		return a;
	}

	/// <summary>
	/// Same limit as ReserveCapacity's check and GetMaxAllocation.
	/// </summary>
	internal unsafe static uint GetMaxSize(std.ElementVector* a)
	{
		return 153391689u;
	}

	/// <summary>
	/// _Last must be reachable from _First in 28-byte steps, because the loop stops only on exact
	/// equality.
	/// </summary>
	internal unsafe static void DestroyRange(std.ElementVector* a, std.RecordBuffer* _First, std.RecordBuffer* _Last)
	{
		if (_First != _Last)
		{
			do
			{
				DestroyRecord(_First);
				_First = (std.RecordBuffer*)((nint)_First + 28);
			}
			while (_First != _Last);
		}
	}

	/// <summary>
	/// Same pattern as AllocateControlBlock: a 4-byte block pointing back to a, stored in a's first
	/// word.
	/// </summary>
	internal unsafe static std.StringBlockHolder* AllocateBlockHolder(std.StringBlockHolder* a, std.ElementHolder* _Al)
	{
		void* ptr = @new(4u);
		std._Aux_cont* result;
		bool constructed = false;
		try
		{
			if (ptr != null)
			{
				*(int*)ptr = (int)a;
				result = (std._Aux_cont*)ptr;
			}
			else
			{
				result = null;
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete(ptr, ptr);
			}
		}
		*(int*)a = (int)result;
		return a;
	}

	/// <summary>
	/// Frees the buffer whatever count is given.
	/// </summary>
	internal unsafe static void DeallocateBuffer(std.ElementHolder* a, std.RecordBuffer* _Ptr, uint count)
	{
		delete((void*)_Ptr);
	}

	internal unsafe static uint GetMaxAllocation(std.ElementHolder* a)
	{
		return 153391689u;
	}

	internal unsafe static void DestroyElements(std.RecordBuffer* _First, std.RecordBuffer* _Last, std.ElementHolder* _Al)
	{
		if (_First != _Last)
		{
			std.RecordBuffer* element = _First;
			do
			{
				DestroyRecord(element);
				element = (std.RecordBuffer*)((nint)element + 28);
			}
			while (element != _Last);
		}
	}

	internal unsafe static std.AllocatorRef* GetIdentity(std.AllocatorRef* a, std.ElementHolder* b)
	{
		return a;
	}

	internal unsafe static std._Nonscalar_ptr_iterator_tag CreateIteratorTag(std.RecordBuffer** first, std.RecordBuffer** last)
	{
		return default(std._Nonscalar_ptr_iterator_tag);
	}

	/// <summary>
	/// The tag only selects this overload; the loop matches DestroyRange.
	/// </summary>
	internal unsafe static void DestroyElementsByTag(std.RecordBuffer* _First, std.RecordBuffer* _Last, std.ElementHolder* _Al, std._Nonscalar_ptr_iterator_tag tag)
	{
		if (_First != _Last)
		{
			do
			{
				DestroyRecord(_First);
				_First = (std.RecordBuffer*)((nint)_First + 28);
			}
			while (_First != _Last);
		}
	}

	internal unsafe static void DestroyElement(std.ElementHolder* a, std.RecordBuffer* _Ptr)
	{
		DestroyRecord(_Ptr);
	}

	internal unsafe static void DestroyItem(std.RecordBuffer* _Ptr)
	{
		DestroyRecord(_Ptr);
	}

	/// <summary>
	/// Bit 0 of _Flags decides whether the memory is freed after DestroyRecord; the pointer is returned
	/// either way.
	/// </summary>
	internal unsafe static void* DestroyAndFree(std.RecordBuffer* _Ptr, uint _Flags)
	{
		DestroyRecord(_Ptr);
		if ((_Flags & 1) != 0)
		{
			delete((void*)_Ptr);
		}
		return _Ptr;
	}

	/// <summary>
	/// Layout: frame count +0, window start tick +4, latest tick +8, and the frame rate as a float
	/// at +12.
	/// </summary>
	internal unsafe static Velsalor.Fps* InitializeFpsCounter(Velsalor.Fps* fps)
	{
		*(int*)fps = 0;
		*(int*)((nint)fps + 4) = 0;
		*(int*)((nint)fps + 8) = 0;
		*(float*)((nint)fps + 12) = 0f;
		return fps;
	}

	internal unsafe static void DisposeFpsCounter(Velsalor.Fps* a)
	{
	}

	/// <summary>
	/// Counts one frame per call. The first call only records the start tick. Once 1000 ms or more
	/// have passed, the rate becomes frames·1000/elapsed and a new window starts; true is returned
	/// only then. For example, 61 frames over 1017 ms give about 59.98. Unsigned subtraction keeps
	/// elapsed correct across a GetTickCount wrap.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool UpdateFrameRate(Velsalor.Fps* fps)
	{
		uint now = GetTickCount();
		*(int*)((nint)fps + 8) = (int)now;
		*(int*)fps = *(int*)fps + 1;
		int frames = *(int*)fps;
		uint started = (uint)(*(int*)((nint)fps + 4));
		bool result = false;
		// A start tick of exactly 0 is taken as "no window yet", so the window restarts on the
		// next call.
		if (started == 0u)
		{
			*(int*)((nint)fps + 4) = (int)now;
		}
		else
		{
			uint elapsed = now - started;
			if (elapsed >= 1000u)
			{
				result = true;
				*(float*)((nint)fps + 12) = (float)(frames * 1000) / (float)elapsed;
				*(int*)((nint)fps + 4) = (int)now;
				*(int*)fps = 0;
			}
		}
		return result;
	}

	/// <summary>
	/// Returns 0 until the first full window completes.
	/// </summary>
	internal unsafe static float GetFrameRate(Velsalor.Fps* fps)
	{
		return *(float*)((nint)fps + 12);
	}

	internal unsafe static void InitGammaDialog(CGammaDlg* dialog)
	{
		InitDialogBase((CDialog*)dialog);
	}

	internal unsafe static void OnDataExchange(CGammaDlg* a, CDataExchange* pDX)
	{
	}

	internal unsafe static AFX_MSGMAP* GetDialogMessageMap(CGammaDlg* a)
	{
		return GetGammaThisMessageMap();
	}

	/// <summary>
	/// p holds area p[0], mean p[1], sigma p[2] and baseline p[3]. The result is
	/// p[0]/(√6.28318·σ)·exp(−(t−μ)²/(2σ²)) + p[3]; at t = μ with area 1, σ 1 and baseline 0 it
	/// gives about 0.3989.
	/// </summary>
	internal unsafe static double EvaluateGaussian(GaussFit* fit, double t, double* p)
	{
		double distance = t - *(double*)((nint)p + 8);
		return Math.Exp(0.0 - distance * distance / (*(double*)((nint)p + 16) * 2.0 * *(double*)((nint)p + 16))) * (*(double*)p / (Math.Sqrt(6.28318) * *(double*)((nint)p + 16))) + *(double*)((nint)p + 24);
	}

	/// <summary>
	/// The first pass finds the maximum, with ymax starting at the smallest int so any sample
	/// qualifies. The second pass stores every index holding it. posmax becomes the integer
	/// midpoint of the first and last such index: for y = {1, 5, 2, 5}, maxplaces is {1, 3}, count
	/// is 2 and posmax is 2.
	/// </summary>
	internal unsafe static int FindPeakIndices(GaussFit* fit, int* maxplaces, int* y, int len, double* posmax, double* ymax)
	{
		int count = 0;
		*ymax = -2147483648.0;
		for (int i = 0; i < len; i++)
		{
			double value = *(int*)(i * 4 + (nint)y);
			if (value >= *ymax)
			{
				*ymax = value;
				*posmax = i;
			}
		}
		for (int j = 0; j < len; j++)
		{
			if (*(int*)(j * 4 + (nint)y) == *ymax)
			{
				*(int*)(count * 4 + (nint)maxplaces) = j;
				count++;
			}
		}
		*posmax = (*(int*)(count * 4 + (nint)maxplaces - 4) + *maxplaces) / 2;
		return count;
	}

	/// <summary>
	/// Adds (yk[i] − offset)·sep while i &lt; length, so a length of 2.5 covers i = 0, 1, 2. With
	/// yk = {3, 5}, offset 1 and sep 2 the sum is 12.
	/// </summary>
	internal unsafe static double SumWeightedOffsets(GaussFit* fit, int* yk, double length, int sep, double offset)
	{
		double sum = 0.0;
		for (int i = 0; (double)i < length; i++)
		{
			sum = (*(int*)(i * 4 + (nint)yk) - offset) * (double)sep + sum;
		}
		return sum;
	}

	/// <summary>
	/// The int at +48 is passed to lm_lmdif multiplied by n_par + 1; with 4 parameters that gives 1000.
	/// </summary>
	internal unsafe static void SetDefaultControl(GaussFit* fit, lm_control_type* control)
	{
		*(int*)((nint)control + 48) = 200;
		*(double*)((nint)control + 24) = 1E-14;
		*(double*)((nint)control + 32) = 200.0;
		*(double*)control = 1E-14;
		*(double*)((nint)control + 8) = 1E-14;
		*(double*)((nint)control + 16) = 1E-14;
	}

	/// <summary>
	/// Status at +56 is 9 when a work buffer cannot be allocated, 10 when lm_lmdif leaves it negative,
	/// otherwise lm_lmdif's value, and it is copied to err. The norm of the final residuals goes to +40.
	/// </summary>
	internal unsafe static void RunLevenbergMarquardt(GaussFit* fit, int m_dat, int n_par, double* par, void* data, lm_control_type* control)
	{
		double* residuals;
		double* diagonal;
		double* projected;
		double* jacobian;
		double* work1;
		double* work2;
		double* work3;
		double* work4;
		int* pivots;
		// The || chain stops at the first failing malloc. Residuals and work4 hold m_dat doubles,
		// the Jacobian m_dat·n_par, pivots n_par ints, and the rest n_par doubles; for 100 points
		// and 4 parameters the Jacobian takes 3200 bytes.
		if ((residuals = (double*)malloc((uint)(m_dat * 8))) == null
			|| (diagonal = (double*)malloc((uint)(n_par * 8))) == null
			|| (projected = (double*)malloc((uint)(n_par * 8))) == null
			|| (jacobian = (double*)malloc((uint)(m_dat * n_par << 3))) == null
			|| (work1 = (double*)malloc((uint)(n_par * 8))) == null
			|| (work2 = (double*)malloc((uint)(n_par * 8))) == null
			|| (work3 = (double*)malloc((uint)(n_par * 8))) == null
			|| (work4 = (double*)malloc((uint)(m_dat * 8))) == null
			|| (pivots = (int*)malloc((uint)(n_par << 2))) == null)
		{
			*(int*)((nint)control + 56) = 9;
			return;
		}
		*(int*)((nint)control + 56) = 0;
		*(int*)((nint)control + 52) = 0;
		// lm_lmdif writes its status to +56 and its counter to +52 through pointers, so both are
		// zeroed first. The doubles at +0, +8 and +16 go in as its three leading tolerances, +24
		// follows the call limit, and +32 follows the diagonal mode 1.
		lm_lmdif(fit, m_dat, n_par, par, residuals, *(double*)control, *(double*)((nint)control + 8), *(double*)((nint)control + 16), (n_par + 1) * *(int*)((nint)control + 48), *(double*)((nint)control + 24), diagonal, 1, *(double*)((nint)control + 32), (int*)((nint)control + 56), (int*)((nint)control + 52), jacobian, pivots, projected, work1, work2, work3, work4, data);
		*(double*)((nint)control + 40) = ComputeResidualNorm(fit, m_dat, residuals);
		if (*(int*)((nint)control + 56) < 0)
		{
			*(int*)((nint)control + 56) = 10;
		}
		err = *(int*)((nint)control + 56);
		free(residuals);
		free(diagonal);
		free(projected);
		free(jacobian);
		free(work1);
		free(work2);
		free(work3);
		free(work4);
		free(pivots);
	}

	/// <summary>
	/// Same banded norm as ScaledEuclideanNorm, except that a NaN entry is skipped in the
	/// tiny-value branch instead of spoiling the sum.
	/// </summary>
	internal unsafe static double ComputeResidualNorm(GaussFit* fit, int n, double* x)
	{
		double largeSum = 0.0;
		double midSum = 0.0;
		double smallSum = 0.0;
		double largeMax = 0.0;
		double smallMax = 0.0;
		double giant = 1E+150 / (double)n;
		for (int i = 0; i < n; i++)
		{
			double value = Math.Abs(*(double*)(i * 8 + (nint)x));
			double ratio;
			if (value > 1E-160)
			{
				if (value < giant)
				{
					midSum = value * value + midSum;
				}
				else if (value > largeMax)
				{
					ratio = largeMax / value;
					largeSum = ratio * largeSum * ratio + 1.0;
					largeMax = value;
				}
				else
				{
					ratio = value / largeMax;
					largeSum = ratio * ratio + largeSum;
				}
			}
			else if (value > smallMax)
			{
				ratio = smallMax / value;
				smallSum = ratio * smallSum * ratio + 1.0;
				smallMax = value;
			}
			else if (value != 0.0 && !double.IsInfinity(value) && !IsNaN(value))
			{
				ratio = value / smallMax;
				smallSum = ratio * ratio + smallSum;
			}
		}
		if (largeSum != 0.0)
		{
			return Math.Sqrt(midSum / largeMax / largeMax + largeSum) * largeMax;
		}
		if (midSum != 0.0)
		{
			if (midSum >= smallMax)
			{
				return Math.Sqrt((smallMax * smallSum * (smallMax / midSum) + 1.0) * midSum);
			}
			return Math.Sqrt((midSum / smallMax + smallMax * smallSum) * smallMax);
		}
		return Math.Sqrt(smallSum) * smallMax;
	}

	/// <summary>
	/// Under IEEE 754, NaN is the only double that is not equal to itself.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsNaN(double value)
	{
		bool result = false;
		if (value != value)
		{
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Layout: x at +0, y at +8, and a one-byte flag at +16.
	/// </summary>
	internal unsafe static GridPoint* InitializeGridPoint(GridPoint* point)
	{
		*(double*)point = 0.0;
		*(double*)((nint)point + 8) = 0.0;
		*(sbyte*)((nint)point + 16) = 0;
		return point;
	}

	internal unsafe static GridPoint* InitializeGridPointAt(GridPoint* point, double x, double y)
	{
		*(double*)point = x;
		*(double*)((nint)point + 8) = y;
		*(sbyte*)((nint)point + 16) = 0;
		return point;
	}

	internal unsafe static void DisposeGridPoint(GridPoint* a)
	{
	}

	internal unsafe static void SetFlag(GridPoint* point, [MarshalAs(UnmanagedType.U1)] bool val)
	{
		*(bool*)((nint)point + 16) = val;
	}

	internal unsafe static void SetX(GridPoint* point, double x)
	{
		*(double*)point = x;
	}

	internal unsafe static void SetY(GridPoint* point, double y)
	{
		*(double*)((nint)point + 8) = y;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool GetFlag(GridPoint* point)
	{
		// Any nonzero byte reads as true.
		return *(byte*)((nint)point + 16) != 0;
	}

	internal unsafe static double GetX(GridPoint* point)
	{
		return *(double*)point;
	}

	internal unsafe static double GetY(GridPoint* point)
	{
		return *(double*)((nint)point + 8);
	}

	/// <summary>
	/// If ConstructHProfileDoc throws, the raw 5672-byte block is released through DeleteBuffer; a null allocation
	/// yields null.
	/// </summary>
	internal unsafe static CObject* CreateProfileDocument()
	{
		CHProfile32Doc* memory = (CHProfile32Doc*)@new(5672u);
		CHProfile32Doc* result;
		bool constructed = false;
		try
		{
			if (memory != null)
			{
				result = ConstructHProfileDoc(memory);
			}
			else
			{
				result = null;
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				___CxxCallUnwindDelDtor((delegate*<void*, void>)(&DeleteBuffer), (void*)memory);
			}
		}
		return (CObject*)result;
	}

	internal unsafe static CRuntimeClass* GetHProfileDocBaseClass()
	{
		return GetDocumentClass();
	}

	internal unsafe static void InitializeDocumentClass()
	{
		AfxClassInit(GetHProfileDocClass());
	}

	/// <summary>
	/// Reads an object from the archive, checked against the HProfileDoc runtime class, stores it
	/// in *pOb, and returns ar so calls can be chained.
	/// </summary>
	internal unsafe static CArchive* ReadDocumentPointer(CArchive* ar, CHProfile32Doc** pOb)
	{
		*(int*)pOb = (int)ReadObject(ar, GetHProfileDocClass());
		return ar;
	}

	/// <summary>
	/// Maps any nonzero base result to 1.
	/// </summary>
	internal unsafe static int OnNewHProfileDocument(CHProfile32Doc* a)
	{
		return (OnNewDocumentBase((CDocument*)a) != 0) ? 1 : 0;
	}

	internal unsafe static AFX_MSGMAP* GetDocumentMessageMap(CHProfile32Doc* a)
	{
		return GetHProfileDocThisMessageMap();
	}

	/// <summary>
	/// Leaves the critical section embedded at +5644. Under Win32 rules, the same thread must have
	/// entered it earlier.
	/// </summary>
	internal unsafe static void UnlockDocument(CHProfile32Doc* document)
	{
		LeaveCriticalSection((_RTL_CRITICAL_SECTION*)((nint)document + 5644));
	}

	/// <summary>
	/// Any nonzero value at +116 becomes 0, and 0 becomes 1.
	/// </summary>
	internal unsafe static void ToggleDocumentFlag(CHProfile32Doc* document)
	{
		int toggled = ((*(int*)((nint)document + 116) == 0) ? 1 : 0);
		*(int*)((nint)document + 116) = toggled;
	}

	internal unsafe static void SetModifiedFlag(CDocument* a, int bModified)
	{
		*(int*)((nint)a + 72) = bModified;
	}

	internal unsafe static int GetModifiedFlag(CDocument* a)
	{
		return *(int*)((nint)a + 72);
	}

	/// <summary>
	/// Returns the address of the field at +32, not a copy.
	/// </summary>
	internal unsafe static ATL.PackedHandle* GetDocumentBuffer(CDocument* a)
	{
		return (ATL.PackedHandle*)((nint)a + 32);
	}

	/// <summary>
	/// Passes the window handle stored at +32 to InvalidateRect.
	/// </summary>
	internal unsafe static void InvalidateWindowRect(CWnd* window, tagRECT* lpRect, int bErase)
	{
		InvalidateRect(*(int*)((nint)window + 32), lpRect, bErase);
	}

	/// <summary>
	/// Same allocate-construct-unwind pattern as CreateProfileDocument, for a 384-byte view.
	/// </summary>
	internal unsafe static CObject* CreateProfileView()
	{
		CHProfile32View* memory = (CHProfile32View*)@new(384u);
		CHProfile32View* result;
		bool constructed = false;
		try
		{
			if (memory != null)
			{
				result = ConstructHProfileView(memory);
			}
			else
			{
				result = null;
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				___CxxCallUnwindDelDtor((delegate*<void*, void>)(&DeleteBuffer), (void*)memory);
			}
		}
		return (CObject*)result;
	}

	internal unsafe static CRuntimeClass* GetHProfileViewBaseClass()
	{
		return GetViewClass();
	}

	internal unsafe static AFX_MSGMAP* GetViewMessageMap(CHProfile32View* a)
	{
		return GetHProfileViewThisMessageMap();
	}

	/// <summary>
	/// Returns 1 when index is within ±1 of the marker at +124, 2 when within ±1 of the marker at
	/// +126, and 0 otherwise. The first marker wins when both match. After ResetViewState sets both
	/// to −1, indices −2 to 0 still return 1.
	/// </summary>
	internal unsafe static short HitTestMarker(CHProfile32View* view, short index)
	{
		short marker = *(short*)((nint)view + 124);
		if (index >= marker - 1 && index <= marker + 1)
		{
			return 1;
		}
		marker = *(short*)((nint)view + 126);
		if (index >= marker - 1 && index <= marker + 1)
		{
			return 2;
		}
		return 0;
	}

	/// <summary>
	/// The document pointer is at view+84. The document ints at +92 and +100 are truncated to
	/// shorts, and both markers are set to −1, meaning no range is selected.
	/// </summary>
	internal unsafe static void ResetViewState(CHProfile32View* view)
	{
		CHProfile32Doc* document = (CHProfile32Doc*)*(int*)((nint)view + 84);
		*(short*)((nint)view + 138) = (short)(*(int*)((nint)document + 92));
		*(short*)((nint)view + 140) = (short)(*(int*)((nint)document + 100));
		*(short*)((nint)view + 124) = -1;
		*(short*)((nint)view + 126) = -1;
	}

	/// <summary>
	/// Works over the whole array when the left marker is −1; otherwise it uses the markers minus
	/// the document origin at +92. It finds the highest sample, then walks out from it on each side
	/// to the first sample below that side's mean. The mean is recomputed over the outer part up to
	/// three times. Results are array indices stored as doubles.
	/// </summary>
	internal unsafe static void ComputePeakPositions(CHProfile32View* view, int* pArray, uint length, double* posMiniL, double* posMiniR, double* posMaxi)
	{
		CHProfile32Doc* document = (CHProfile32Doc*)*(int*)((nint)view + 84);
		short markerLeft = *(short*)((nint)view + 124);
		int first;
		int last;
		if (markerLeft == -1)
		{
			first = 0;
			last = (int)length - 1;
		}
		else
		{
			int origin = *(int*)((nint)document + 92);
			first = markerLeft - origin;
			last = *(short*)((nint)view + 126) - origin;
		}
		int peak = 0;
		uint peakValue = 0u;
		// A strict > keeps the first of equal maxima. Samples are compared as uint, so negative
		// ones count as very large. If no sample exceeds 0, peak stays 0 rather than first.
		for (int i = first; i <= last; i++)
		{
			uint value = (uint)pArray[i];
			if (value > peakValue)
			{
				peakValue = value;
				peak = i;
			}
		}
		double previousLeft = 0.0;
		for (int i = first; i <= peak; i++)
		{
			previousLeft = pArray[i] + previousLeft;
		}
		previousLeft = previousLeft / (peak - first + 1);
		bool found = false;
		int left = first;
		int index = peak;
		if (peak >= first)
		{
			while (!found)
			{
				if ((uint)pArray[index] < previousLeft)
				{
					left = index;
					found = true;
				}
				index--;
				if (index < first)
				{
					break;
				}
			}
		}
		// With samples {2, 4, 10, 6, 1} over 0..4: the peak is 2, the left mean (2+4+10)/3 ≈ 5.33
		// stops the walk at index 1, and the outer mean 3 is stable, so left = 1.
		int passes = 0;
		double averageLeft = 0.0;
		index = first;
		while (index <= left)
		{
			averageLeft = pArray[index] + averageLeft;
			index++;
		}
		averageLeft = averageLeft / (left - first + 1);
		while (previousLeft - averageLeft > 0.0)
		{
			previousLeft = averageLeft;
			averageLeft = 0.0;
			index = first;
			while (index <= left)
			{
				averageLeft = pArray[index] + averageLeft;
				index++;
			}
			averageLeft = averageLeft / (left - first + 1);
			// The downward walk restarts at left + 1, where the summing loop stopped.
			if (averageLeft < previousLeft)
			{
				found = false;
				if (index >= first)
				{
					while (!found)
					{
						if ((uint)pArray[index] < averageLeft)
						{
							left = index;
							found = true;
						}
						index--;
						if (index < first)
						{
							break;
						}
					}
				}
			}
			passes++;
			if (passes >= 3)
			{
				break;
			}
		}
		// For the same samples the right mean is 17/3 ≈ 5.67, and the walk from the peak stops at
		// index 4, where 1 < 5.67.
		double previousRight = 0.0;
		for (int i = peak; i <= last; i++)
		{
			previousRight = pArray[i] + previousRight;
		}
		previousRight = previousRight / (uint)(last - peak + 1);
		found = false;
		int right = last;
		index = peak;
		if (peak <= last)
		{
			while (!found)
			{
				if ((uint)pArray[index] < previousRight)
				{
					right = index;
					found = true;
				}
				index++;
				if (index > last)
				{
					break;
				}
			}
		}
		passes = 0;
		double averageRight = 0.0;
		index = right;
		while (index <= last)
		{
			averageRight = pArray[index] + averageRight;
			index++;
		}
		averageRight = averageRight / (uint)(last - right + 1);
		while (previousRight - averageRight > 0.0)
		{
			previousRight = averageRight;
			averageRight = 0.0;
			index = right;
			while (index <= last)
			{
				averageRight = pArray[index] + averageRight;
				index++;
			}
			averageRight = averageRight / (uint)(last - right + 1);
			if (averageRight < previousRight)
			{
				found = false;
				// This walk starts at right − 1 and moves upward, bounded by the array end rather
				// than by last.
				index = right - 1;
				uint end = length - 1u;
				if (index <= (int)end)
				{
					while (!found)
					{
						if ((uint)pArray[index] < averageRight)
						{
							right = index;
							found = true;
						}
						index++;
						if (index > (int)end)
						{
							break;
						}
					}
				}
			}
			passes++;
			if (passes >= 3)
			{
				break;
			}
		}
		*posMiniL = left;
		*posMiniR = right;
		*posMaxi = peak;
	}

	/// <summary>
	/// Intensity-weighted mean index over [posL, posR], both truncated to int. For y = {0, 2, 4, 2}
	/// over 1..3: total 8, moment 16, result 2.0. An all-zero range gives 0/0 = NaN.
	/// </summary>
	internal unsafe static double ComputeCentroid(CHProfile32View* view, int* pArray, uint length, double posL, double posR)
	{
		int last = (int)posR;
		double total = 0.0;
		double moment = 0.0;
		for (int i = (int)posL; i <= last; i++)
		{
			double value = *(int*)(i * 4 + (nint)pArray);
			total = value + total;
			moment = (double)i * value + moment;
		}
		return moment / total;
	}

	/// <summary>
	/// Finds the x where the line through (x1, y1) and (x2, y2) reaches valMH, and returns the
	/// midpoint when y1 equals y2. For (3, 10), (4, 2) and valMH 6 the result is 3.5.
	/// </summary>
	internal unsafe static double InterpolatePosition(CHProfile32View* view, int* pArray, uint length, int valX1, int valX2, double valMH)
	{
		double x1 = valX1;
		double x2 = valX2;
		double y1 = *(int*)(valX1 * 4 + (nint)pArray);
		double y2 = *(int*)(valX2 * 4 + (nint)pArray);
		double result = ((!(y1 == y2)) ? ((x2 - x1) * (valMH - y1) / (y2 - y1) + x1) : ((x2 + x1) * 0.5));
		return result;
	}

	internal unsafe static double ComputeMedianPosition(CHProfile32View* view, int* pArray, uint length, double pos, double COG)
	{
		double result = 0.0;
		int center = (int)COG;
		// half is midway between the sample at pos and the sample at the truncated COG index.
		double half = (*(int*)((int)pos * 4 + (nint)pArray) + *(int*)(center * 4 + (nint)pArray)) * 0.5;
		// Walks from the centre toward pos until a sample is no longer above half, then
		// interpolates across that step. The walk stops at pos even if the level is never crossed.
		if (pos < COG)
		{
			int index = center;
			uint value = (uint)pArray[index];
			if (index > pos)
			{
				while (value > half)
				{
					index--;
					value = (uint)pArray[index];
					if (!(index > pos))
					{
						break;
					}
				}
			}
			if (index < (int)(length - 1u))
			{
				result = InterpolatePosition(view, pArray, length, index, index + 1, half);
			}
			else
			{
				// At the last index there is no right neighbour, so the array end is returned.
				result = length - 1u;
			}
		}
		else if (pos >= COG)
		{
			int index = center;
			uint value = (uint)pArray[index];
			uint end = length - 1u;
			if (index < (int)end)
			{
				while (value > half)
				{
					index++;
					value = (uint)pArray[index];
					if (index >= (int)end)
					{
						break;
					}
				}
			}
			if (index > 0)
			{
				result = InterpolatePosition(view, pArray, length, index - 1, index, half);
			}
			else
			{
				// At index 0 there is no left neighbour, so 0 is returned.
				result = 0.0;
			}
		}
		return result;
	}

	/// <summary>
	/// Same Gaussian as EvaluateGaussian, with area, mean, sigma and baseline passed separately.
	/// </summary>
	internal static double fgauss(double xk, double A, double mu, double sigma, double C)
	{
		double distance = xk - mu;
		return Math.Exp(0.0 - distance * distance / (sigma * 2.0 * sigma)) * (A / (Math.Sqrt(6.28318) * sigma)) + C;
	}

	/// <summary>
	/// Reads area, mean, sigma and baseline from consecutive doubles starting at document+5488.
	/// </summary>
	internal unsafe static double EvaluateFitAt(CHProfile32View* view, int x)
	{
		CHProfile32Doc* document = (CHProfile32Doc*)*(int*)((nint)view + 84);
		return fgauss(x, *(double*)((nint)document + 5488), *(double*)((nint)document + 5496), *(double*)((nint)document + 5504), *(double*)((nint)document + 5512));
	}

	/// <summary>
	/// Registers a window class using icon resource 193 and writes the returned class name into the
	/// CREATESTRUCTA lpszClass field at +40, before the base view adjusts cs.
	/// </summary>
	internal unsafe static int PreCreateWindow(CHProfile32View* a, tagCREATESTRUCTA* cs)
	{
		AfxGetModuleState();
		HICON__* icon = LoadIconA(AfxFindResourceHandle(193u, 14), (sbyte*)(nuint)193);
		*(int*)((nint)cs + 40) = (int)AfxRegisterWndClass(4131u, 0, (HBRUSH__*)GetStockObject(5), icon);
		return PreCreateWindowBase((CView*)a, cs);
	}

	internal unsafe static void OnBeginPrinting(CHProfile32View* a, CDC* pDC, CPrintInfo* pInfo)
	{
	}

	internal unsafe static void OnEndPrinting(CHProfile32View* a, CDC* pDC, CPrintInfo* pInfo)
	{
	}

	/// <summary>
	/// The flag at +88 is cleared, then the whole client area is invalidated with erase.
	/// </summary>
	internal unsafe static void ClearHighlight(CHProfile32View* view)
	{
		*(int*)((nint)view + 88) = 0;
		InvalidateRect(*(int*)((nint)view + 32), null, 1);
	}

	internal unsafe static void ShowHighlight(CHProfile32View* view)
	{
		*(int*)((nint)view + 88) = 1;
		InvalidateRect(*(int*)((nint)view + 32), null, 1);
	}

	/// <summary>
	/// When +92 is nonzero, the count at +104 drops by one but stays at least 1. Otherwise the
	/// mantissa at +100 steps 5→2→1→5, and the exponent at +102 falls on the 1→5 step, so 1000
	/// becomes 500. No step happens at exponent 1 or below.
	/// </summary>
	internal unsafe static void StepAxisRangeDown(CHProfile32View* view)
	{
		if (*(int*)((nint)view + 92) != 0)
		{
			short decades = *(short*)((nint)view + 104);
			if (decades > 1)
			{
				*(short*)((nint)view + 104) = (short)(decades - 1);
			}
		}
		else
		{
			bool rescale = false;
			short exponent = *(short*)((nint)view + 102);
			switch (*(short*)((nint)view + 100))
			{
			case 1:
				if (exponent > 1)
				{
					*(short*)((nint)view + 100) = 5;
					*(short*)((nint)view + 102) = (short)(exponent - 1);
					rescale = true;
				}
				break;
			case 2:
				if (exponent > 1)
				{
					*(short*)((nint)view + 100) = 1;
					rescale = true;
				}
				break;
			case 5:
				if (exponent > 1)
				{
					*(short*)((nint)view + 100) = 2;
					rescale = true;
				}
				break;
			}
			if (rescale)
			{
				double range = Math.Pow(10.0, *(short*)((nint)view + 102)) * *(short*)((nint)view + 100);
				if (range == 0.0)
				{
					*(double*)((nint)view + 112) = 0.0;
				}
				// Step for the offset at +112; a scale of 500 gives 10. An offset the step does
				// not divide is rounded down, to a multiple of 1000 below magnitude 1000 (456
				// becomes 0), otherwise to a multiple of Math.Pow(10, digits − 1). It is then lowered
				// by 1 until the step divides it.
				int tickStep = (int)(range / 50.0);
				// A range under 50, such as 10, gives a step of 0 and leaves the offset alone; int
				// % 0 would throw.
				if (tickStep > 0 && (int)(*(double*)((nint)view + 112)) % tickStep != 0)
				{
					double magnitude = Math.Abs(*(double*)((nint)view + 112));
					if (magnitude < 1000.0)
					{
						*(double*)((nint)view + 112) = (int)Math.Floor(*(double*)((nint)view + 112) / 1000.0) * 1000;
					}
					else
					{
						int digits = (int)Math.Floor(Math.Log10(magnitude)) + 1;
						double unit = Math.Pow(10.0, digits - 1);
						*(double*)((nint)view + 112) = Math.Floor(*(double*)((nint)view + 112) / unit) * unit;
					}
					// Lowering by 1 always reaches a multiple of tickStep within tickStep − 1
					// steps.
					while ((int)(*(double*)((nint)view + 112)) % tickStep != 0)
					{
						*(double*)((nint)view + 112) = *(double*)((nint)view + 112) - 1.0;
					}
				}
			}
		}
		// The view is repainted on every call, even when nothing changed.
		InvalidateRect(*(int*)((nint)view + 32), null, 1);
	}
}
