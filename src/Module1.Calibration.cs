// CCalibration::Serialize: the reading half next to the program's CString writer.
internal partial class Module1
{
	/// <summary>
	/// Stores (mode 0) or loads (mode 1) type, index, the doubles from value to focus in their
	/// order (linear, optical, pixelsize), useImageSize, useTrigger, the point count, the used
	/// points (x, value) and mathFunc.
	/// </summary>
	internal static unsafe void SerializeCalibration(CCalibration* self, CArchive* ar)
	{
		bool loading = ar->m_nMode == 1;
		void Field(void* p, uint n) { if (loading) ReadArchive(ar, p, n); else WriteArchive(ar, p, n); }
		Field(&self->type, 2);
		Field(&self->index, 2);
		for (double* d = &self->value; d <= &self->focus; d++) Field(d, 8);
		Field(&self->useImageSize, 4);
		Field(&self->useTrigger, 4);
		Field(&self->numVertCoord, 2);
		for (int i = 0; i < self->numVertCoord && i < 256; i++)
		{
			Field(&self->vertCoordX[i], 2);
			Field(&self->vertCoordV[i], 8);
		}
		if (loading) ReadString(ar, (PackedHandle*)&self->mathFunc);
		else SerializeString(ar, (PackedHandle*)&self->mathFunc);
	}
}
