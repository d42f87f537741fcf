namespace Opto32
{
	// The timing-controller and trigger-setup forms: the app keeps handles to them (src/Module1.AppDocument.cs),
	// and nothing in the program gives them any content or opens them.

	public class FormTimingController : System.Windows.Forms.Form
	{
	}

	public class FormTriggerSetup : System.Windows.Forms.Form
	{
	}
}
