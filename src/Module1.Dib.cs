// CDib's runtime class and constructor (src/Module1.3.cs holds its creation, class init and
// reading through CArchive).
internal partial class Module1
{
	private static unsafe CRuntimeClass* s_dibClass;
	private static unsafe CRuntimeClass* s_objectClass;

	/// <summary>CObject::GetThisClass.</summary>
	internal static unsafe CRuntimeClass* jfo() => s_objectClass != null ? s_objectClass : (s_objectClass = RuntimeClasses.Define("CObject", 4, null, null));

	/// <summary>CDib's class: made by CreateDib, derived from CObject (GetDibRuntimeClass).</summary>
	internal static unsafe CRuntimeClass* fhm() => s_dibClass != null ? s_dibClass : (s_dibClass = RuntimeClasses.Define("CDib", 84, &CreateDib, GetDibRuntimeClass()));

	/// <summary>CDib's constructor: an empty DIB whose +0 (where C++ keeps the vtable) names its class.</summary>
	internal static unsafe CDib* fhq(CDib* dib)
	{
		*(int*)dib = (int)fhm();
		return dib;
	}
}
