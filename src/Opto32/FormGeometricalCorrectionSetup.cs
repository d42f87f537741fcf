namespace Opto32
{
	// The geometric-correction setup form: the program keeps a handle slot for it
	// (src/Module1.GeometricCorrection.cs), and nothing in the program gives it any content or opens it.
	public class FormGeometricalCorrectionSetup : System.Windows.Forms.Form
	{
	}
}
