/*
 * Tests drive the app through Module1 calls and read results from the static OptoCameraDevice
 * fields or from raw bytes at fixed offsets inside the app. Each test owns a settings file through
 * OwnSettings, which the timing test overwrites before StartTimingUnits reads it. Dispose releases
 * both timing controller slots before the settings are disposed.
 */
using System;
using System.IO;
using Velsalor.Configuration;
using Xunit;

namespace Opto32.Tests
{
	/// <summary>Each test makes an app with the camera linked as the start does, on a configuration
	/// of its own.</summary>
	public unsafe class AppTests : IDisposable
	{
		private readonly OwnSettings m_settings = new OwnSettings();
		private readonly COpto32App* m_app;

		public AppTests()
		{
			m_app = OwnSettings.StartApp();
		}

		public void Dispose()
		{
			Module1.ReleaseTimingController(Module1.GetTimingController(m_app, 1));
			Module1.ReleaseTimingController(Module1.GetTimingController(m_app, 2));
			m_settings.Dispose();
		}

		private TriggerSetup* Setup => Module1.GetTriggerSetup(m_app);

		/// <summary>
		/// A 16-bit word at byte 1492 plus offset in the app; the tests read it at offsets 8 and
		/// 10.
		/// </summary>
		private ushort StatusWord(int offset) => *(ushort*)((byte*)m_app + 1492 + offset);

		[Fact]
		public void CamerasSwitchOnOnlyWhenLinkedOrAttached()
		{
			Module1.SetPcGatingMode(Module1.GetPcGatingSetup(Setup), TSPCGating.eTM_PCGating.eTM_PCGating_INT);
			Module1.SetMcpGatingMode(Module1.GetMcpGatingSetup(Setup), TSMCPGating.eTM_MCPGating.eTM_MCPGating_EXT);
			Module1.SetShutter(Module1.GetStreakCamera(m_app), 1);
			// The read-out's address is stored as a 32-bit int at byte 7616, where ActivateCameras
			// finds it; its first int then shows what activation wrote.
			var readout = (Velsalor.ReadOutCamera*)Module1.@new(24);
			*(int*)((byte*)m_app + 7616) = (int)readout;

			Module1.ActivateCameras(m_app, true, true);
			Assert.Equal(new[] { 0, 3, 4, 0 }, new int[] { OptoCameraDevice.ShutterMode, OptoCameraDevice.TriggerCath, OptoCameraDevice.Trigger, *(int*)readout });

			*((byte*)m_app + 7752) = 1;
			// With byte 7752 set, this call writes 2048 into the read-out's first int.
			Module1.ActivateCameras(m_app, false, true);
			Assert.Equal(2048, *(int*)readout);

			// While unlinked, the external PC mode does not reach the camera, so the cathode
			// trigger keeps its 3; Linked is set back before the asserts.
			OptoCameraDevice.Linked = false;
			Module1.SetPcGatingMode(Module1.GetPcGatingSetup(Setup), TSPCGating.eTM_PCGating.eTM_PCGating_EXT);
			Module1.ActivateCameras(m_app, true, false);
			OptoCameraDevice.Linked = true;
			Assert.Equal(3, OptoCameraDevice.TriggerCath);
			Assert.True(Module1.ReleaseReadOutCamera(m_app) && Module1.GetReadOutCamera(m_app) == null);
		}

		[Fact]
		public void GatingModesSendTheCodesOfTheirTables()
		{
			var pc = new int[8];
			for (int mode = 0; mode < 8; mode++)
			{
				Module1.SetPcGatingMode(Module1.GetPcGatingSetup(Setup), (TSPCGating.eTM_PCGating)mode);
				Module1.ApplyPcGating(m_app);
				pc[mode] = StatusWord(10);
			}
			// PC modes 0 to 7 in order; modes 0 and 7 both give code 1.
			Assert.Equal(new[] { 1, 2, 10, 11, 3, 4, 12, 1 }, pc);
			var mcp = new int[6];
			for (int mode = 0; mode < 6; mode++)
			{
				Module1.SetMcpGatingMode(Module1.GetMcpGatingSetup(Setup), (TSMCPGating.eTM_MCPGating)mode);
				Module1.ApplyMcpGating(m_app);
				mcp[mode] = OptoCameraDevice.Trigger;
			}
			Assert.Equal(new[] { 1, 2, 3, 4, 12, 1 }, mcp);
			Assert.Equal(1, StatusWord(8));

			OptoCameraDevice.Option = 0;
			OptoCameraDevice.Mcp = false;
			Module1.SetPcGatingMode(Module1.GetPcGatingSetup(Setup), TSPCGating.eTM_PCGating.eTM_PCGating_INT);
			Module1.SetMcpGatingMode(Module1.GetMcpGatingSetup(Setup), TSMCPGating.eTM_MCPGating.eTM_MCPGating_INT);
			Module1.ApplyPcGating(m_app);
			Module1.ApplyMcpGating(m_app);
			Assert.Equal(new[] { 1, 1 }, new int[] { OptoCameraDevice.TriggerCath, OptoCameraDevice.Trigger });
		}

		[Fact]
		public void SweepTriggerIsArmedOnlyForAnEnabledSetupOnTheFirstUnitsMode()
		{
			TSSweepUnit* first = Module1.GetSweepUnitSetup(Setup);
			TSSweepUnit* second = Module1.GetSecondSweepUnitSetup(Setup);
			// Counts how many arms a single RefreshSweepTrigger call adds to ArmCount for the
			// given disabled flags and first-unit mode.
			int Arms(bool firstDisabled, bool secondDisabled, int firstMode)
			{
				Module1.SetSweepUnitDisabled(first, firstDisabled);
				Module1.SetSweepUnitDisabled(second, secondDisabled);
				Module1.SetSweepUnitMode(first, (TSSweepUnit.eTM_SweepUnit)firstMode);
				int before = OptoCameraDevice.ArmCount;
				Module1.RefreshSweepTrigger(m_app);
				return OptoCameraDevice.ArmCount - before;
			}

			Assert.Equal(new[] { 1, 1, 0, 0 }, new[] { Arms(false, true, 0), Arms(true, false, 0), Arms(true, true, 0), Arms(false, false, 1) });
			// With units 1 and 2 absent, nothing is armed even on mode 0 with both units enabled.
			OptoCameraDevice.UnitPresent[1] = OptoCameraDevice.UnitPresent[2] = false;
			Assert.Equal(0, Arms(false, false, 0));
		}

		[Fact]
		public void TimingUnitsStartFromTheConfigurationAndAnswerForTheSecond()
		{
			File.WriteAllText(m_settings.File, "[SweepUnit1001]\nTimingController=0\n[SweepUnit1002]\nTimingController=3\n");
			Assert.True(Module1.StartTimingUnits(m_app));
			Assert.True(Module1.GetTimingController(m_app, 1) == null && Module1.GetTimingController(m_app, 2) != null);
			Assert.Equal(1, *((byte*)m_app + 7540));

			// With the values swapped, the start reports false, yet slot 1 then holds a controller
			// that reports ready.
			File.WriteAllText(m_settings.File, "[SweepUnit1001]\nTimingController=3\n[SweepUnit1002]\nTimingController=0\n");
			Assert.False(Module1.StartTimingUnits(m_app));
			Assert.True(Module1.IsDeviceReady(Module1.GetTimingController(m_app, 1)));
		}
	}
}
