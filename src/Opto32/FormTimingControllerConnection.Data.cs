using System.Windows.Forms;

namespace Opto32
{
	// FormTimingControllerConnection: the sweep unit's data in the configuration file that setData
	// names, [SweepUnit<id>]: Name, TimingController (the type combo's index) and the connection
	// data its view keeps.

	public partial class FormTimingControllerConnection
	{
		private unsafe RecordBuffer* m_configuration;

		private void fillCBTimingController()
		{
			m_cbType.Items.Clear();
			m_cbType.Items.AddRange(new object[] { "None", "TDC", "DG645", "Internal Delay" });
		}

		private unsafe void loadSweepUnitData()
		{
			if (m_configuration == null)
			{
				m_configuration = (RecordBuffer*)Module1.@new(28u);
				Module1.InitString(m_configuration);
			}
			MarshalString(m_configFileName, m_configuration);

			string section = "SweepUnit" + m_sweepUnitID;
			m_tbSweepUnitName.Text = getSweepUnitName(Module1.ReadIniString((Velsalor.IniFile*)m_configuration, section, "Name", ""));
			m_tcType = int.Parse(Module1.ReadIniString((Velsalor.IniFile*)m_configuration, section, "TimingController", "0"));
			m_cbType.SelectedIndex = m_tcType;
		}

		private unsafe void saveData()
		{
			string section = "SweepUnit" + m_sweepUnitID;
			Module1.WriteIniString((Velsalor.IniFile*)m_configuration, section, "Name", m_tbSweepUnitName.Text);
			Module1.WriteIniString((Velsalor.IniFile*)m_configuration, section, "TimingController", m_tcType.ToString());
			(m_viewConnectionData as ViewTimingControllerConnectionPort)?.saveData();
		}
	}
}
