/*
 * Sets every trigger mode, writes them to the configuration, then clears the loaded configuration
 * so a new app reads them back from the file. The expected values also cover the first sweep unit,
 * which was never set: it reads back mode 0 and not disabled. The enum values read back as
 * numbers: EXT for MCP gating as 3 and LaserCheck for PC gating as 6. The expected values are
 * longs, so a sweep unit number of 4000000000, above the int range, is compared exactly.
 */
using System;
using System.IO;
using Velsalor.Configuration;
using Xunit;

namespace Opto32.Tests
{
	public unsafe class TriggerSetupTests
	{
		[Fact]
		public void ModesSetAreReadBackAtTheNextStart()
		{
			using (new OwnSettings())
			{
				TriggerSetup* setup = Module1.GetTriggerSetup(Program.CreateApp());
				Module1.SetShutterMode(Module1.GetShutterSetup(setup), (TSShutter.eTM_Shutter)1);
				Module1.SetReadoutMode(Module1.GetReadoutSetup(setup), (TSReadout.eTM_Readout)1);
				Module1.SetMcpGatingMode(Module1.GetMcpGatingSetup(setup), TSMCPGating.eTM_MCPGating.eTM_MCPGating_EXT);
				Module1.SetPcGatingMode(Module1.GetPcGatingSetup(setup), TSPCGating.eTM_PCGating.eTM_PCGating_LaserCheck);
				Module1.SetSweepUnitMode(Module1.GetSecondSweepUnitSetup(setup), (TSSweepUnit.eTM_SweepUnit)2);
				Module1.SetSweepUnitDisabled(Module1.GetSecondSweepUnitSetup(setup), true);
				Module1.SetSweepUnitNo(Module1.GetSecondSweepUnitSetup(setup), 4000000000u);
				Module1.SetSetupId(setup, 17);
				Module1.WriteTriggerSetup(Module1.GetConfiguration(), setup);

				// With the configuration cleared, CreateApp loads it again, so the values below
				// come from the written file and not from memory.
				Module1.appConfiguration = null;
				setup = Module1.GetTriggerSetup(Program.CreateApp());
				Assert.Equal(new long[] { 1, 1, 3, 6, 0, 0, 2, 1, 4000000000, 17 }, new long[]
				{
					(int)Module1.GetShutterMode(Module1.GetShutterSetup(setup)),
					(int)Module1.GetReadoutMode(Module1.GetReadoutSetup(setup)),
					(int)Module1.GetMcpGatingMode(Module1.GetMcpGatingSetup(setup)),
					(int)Module1.GetPcGatingMode(Module1.GetPcGatingSetup(setup)),
					(int)Module1.GetSweepUnitMode(Module1.GetSweepUnitSetup(setup)),
					Module1.IsSweepUnitDisabled(Module1.GetSweepUnitSetup(setup)) ? 1 : 0,
					(int)Module1.GetSweepUnitMode(Module1.GetSecondSweepUnitSetup(setup)),
					Module1.IsSweepUnitDisabled(Module1.GetSecondSweepUnitSetup(setup)) ? 1 : 0,
					Module1.GetSweepUnitNo(Module1.GetSecondSweepUnitSetup(setup)),
					Module1.GetSetupId(setup),
				});
			}
		}
	}
}
