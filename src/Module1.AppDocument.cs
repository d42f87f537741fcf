/*
 * Helpers that reach into native application, dialog, document and vector objects by fixed byte
 * offsets and pass the values to camera, timing, filter and container routines. The application
 * helpers read the streak camera pointer at offset 6420 and the trigger setup at offset 7620. They
 * turn configured gating and sweep modes into trigger codes and guard camera activation with a
 * critical section. The document helpers pick an image filter, walk region slots, copy the
 * selected ROI into the application object and lock the document through its own critical section.
 * The GCHandle slots let native memory refer to managed forms. The integer-vector helpers assume
 * begin, end and capacity-end pointers at offsets 12, 16 and 20 with 4-byte elements, and they
 * check that iterators share a container before comparing them.
 */
using System;
using System.Runtime.InteropServices;

internal unsafe partial class Module1
{
    internal static void ActivateCameras(COpto32App* app, bool activateStreakCamera, bool activateReadoutCamera)
    {
        // The critical section at offset 7592 is held for the whole activation, so starting the
        // readout camera and gating the streak camera happen as one step with respect to other
        // holders of that section.
        _RTL_CRITICAL_SECTION* section = (_RTL_CRITICAL_SECTION*)((byte*)app + 7592);

        EnterCriticalSection(section);
        // The readout camera starts only if the caller asks for it and the attached flag at offset
        // 7752 is nonzero; a request for an unattached camera is silently ignored.
        if (activateReadoutCamera && IsReadOutCameraAttached(app))
            StartReadOutCamera(app);
        // The streak camera pointer at offset 6420 is checked with IsLinked first, so an unlinked
        // camera gets neither SetOpenState nor ApplyGatings.
        if (activateStreakCamera && IsLinked(*(Velsalor.StreakCamera**)((byte*)app + 6420)))
        {
            // SetOpenState runs before ApplyGatings for the streak camera; keep this order if the steps are changed.
            SetOpenState(app, false, false);
            ApplyGatings(app);
        }
        LeaveCriticalSection(section);
    }

    internal static void ApplyPcGating(COpto32App* app)
    {
        // Gating is applied only when GetOption reports a nonzero value for the streak camera;
        // otherwise the camera's trigger is left untouched.
        if (GetOption(*(Velsalor.StreakCamera**)((byte*)app + 6420), false) != 0)
        {
            ushort trigger;
            Velsalor.Configuration.TSPCGating* gating =
                GetPcGatingSetup((Velsalor.Configuration.TriggerSetup*)((byte*)app + 7620))
            ;

            // A null gating setup skips both the trigger write and the status wait.
            if (gating != null)
            {
                // Maps the configured photocathode gating mode to the trigger code sent to the
                // camera. For example eTM_PCGating_3 gives 10 and eTM_PCGating_LaserCheck gives
                // 12. Any mode not listed falls back to 1, the same code as eTM_PCGating_1.
                switch (GetPcGatingMode(gating))
                {
                    case Velsalor.Configuration.TSPCGating.eTM_PCGating.eTM_PCGating_1:
                    {
                        trigger = 1;
                        break;
                    }
                    case Velsalor.Configuration.TSPCGating.eTM_PCGating.eTM_PCGating_2:
                    {
                        trigger = 2;
                        break;
                    }
                    case Velsalor.Configuration.TSPCGating.eTM_PCGating.eTM_PCGating_3:
                    {
                        trigger = 10;
                        break;
                    }
                    case Velsalor.Configuration.TSPCGating.eTM_PCGating.eTM_PCGating_4:
                    {
                        trigger = 11;
                        break;
                    }
                    case Velsalor.Configuration.TSPCGating.eTM_PCGating.eTM_PCGating_INT:
                    {
                        trigger = 3;
                        break;
                    }
                    case Velsalor.Configuration.TSPCGating.eTM_PCGating.eTM_PCGating_EXT:
                    {
                        trigger = 4;
                        break;
                    }
                    case Velsalor.Configuration.TSPCGating.eTM_PCGating.eTM_PCGating_LaserCheck:
                    {
                        trigger = 12;
                        break;
                    }
                    default:
                    {
                        trigger = 1;
                        break;
                    }
                }

                // The photocathode trigger goes through SetTriggerCath, while the MCP path uses
                // SetTrigger on the same camera pointer.
                SetTriggerCath(*(Velsalor.StreakCamera**)((byte*)app + 6420), trigger);
                // WaitForCameraStatus is always called with 50 straight after the trigger is set; the MCP path
                // passes the same value.
                WaitForCameraStatus(app, 50u);
            }
        }
    }

    internal static void ApplyMcpGating(COpto32App* app)
    {
        // MCP gating is configured only when IsMcpAvailable reports the MCP on the streak camera.
        if (IsMcpAvailable(*(Velsalor.StreakCamera**)((byte*)app + 6420), false))
        {
            ushort trigger;
            Velsalor.Configuration.TSMCPGating* gating =
                GetMcpGatingSetup((Velsalor.Configuration.TriggerSetup*)((byte*)app + 7620))
            ;

            if (gating != null)
            {
                // Uses the same code mapping as the photocathode path except that there are no
                // codes 10 and 11. An unlisted mode falls back to 1, so eTM_MCPGating_EXT sends 4
                // and an unknown value sends 1.
                switch (GetMcpGatingMode(gating))
                {
                    case Velsalor.Configuration.TSMCPGating.eTM_MCPGating.eTM_MCPGating_1:
                    {
                        trigger = 1;
                        break;
                    }
                    case Velsalor.Configuration.TSMCPGating.eTM_MCPGating.eTM_MCPGating_2:
                    {
                        trigger = 2;
                        break;
                    }
                    case Velsalor.Configuration.TSMCPGating.eTM_MCPGating.eTM_MCPGating_INT:
                    {
                        trigger = 3;
                        break;
                    }
                    case Velsalor.Configuration.TSMCPGating.eTM_MCPGating.eTM_MCPGating_EXT:
                    {
                        trigger = 4;
                        break;
                    }
                    case Velsalor.Configuration.TSMCPGating.eTM_MCPGating.eTM_MCPGating_LaserCheck:
                    {
                        trigger = 12;
                        break;
                    }
                    default:
                    {
                        trigger = 1;
                        break;
                    }
                }

                SetTrigger(*(Velsalor.StreakCamera**)((byte*)app + 6420), trigger);
                WaitForCameraStatus(app, 50u);
            }
        }
    }

    /// <summary>
    /// Forwards directly to ArmSweepUnitTrigger with no extra checks.
    /// </summary>
    internal static void RefreshSweepTrigger(COpto32App* app)
    {
        ArmSweepUnitTrigger(app);
    }

    internal static void ClearPendingState(COpto32App* app)
    {
    }

    internal static void ArmSweepUnitTrigger(COpto32App* app)
    {
        // Four conditions must all hold before the trigger is armed: the camera is linked, at
        // least one sweep unit is available, at least one sweep unit setup is enabled, and the
        // first setup's mode is eTM_SweepUnit1.
        Velsalor.StreakCamera* camera = *(Velsalor.StreakCamera**)((byte*)app + 6420);
        if (IsLinked(camera))
        {
            if (IsSweepUnit1Available(camera, false) || IsSweepUnit2Available(camera, false))
            {
                Velsalor.Configuration.TSSweepUnit* sweepUnit;
                Velsalor.Configuration.TriggerSetup* setup = (Velsalor.Configuration.TriggerSetup*)((byte*)app + 7620);
                sweepUnit = GetSweepUnitSetup(setup);

                // The second sweep unit setup only takes part in the disabled check. Its mode is
                // never inspected, so a second unit that is enabled alone still arms only when the
                // first setup's mode is eTM_SweepUnit1.
                Velsalor.Configuration.TSSweepUnit* secondSweepUnit =
                    GetSecondSweepUnitSetup(setup)
                ;

                if (!IsSweepUnitDisabled(sweepUnit) || !IsSweepUnitDisabled(secondSweepUnit))
                {
                    if (GetSweepUnitMode(sweepUnit) == Velsalor.Configuration.TSSweepUnit.eTM_SweepUnit.eTM_SweepUnit1)
                    {
                        ArmTrigger(camera);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The acquisition flag is a single byte at offset 7543, shared with IsAcquisitionActive; any
    /// nonzero byte reads back as active.
    /// </summary>
    internal static void SetAcquisitionActive(COpto32App* app, bool active)
    {
        *(bool*)((byte*)app + 7543) = active;
    }

    internal static bool IsAcquisitionActive(COpto32App* app)
    {
        return *(byte*)((byte*)app + 7543) != 0;
    }

    internal static Hardware.TimingController.TCBase* GetTimingController(COpto32App* app, int unitNo)
    {
        // The two timing controllers are stored as 32-bit pointer values at offsets 6404 and 6408.
        // Any unit number other than 1 or 2 returns null, so callers must check the result.
        if (unitNo == 1) return (Hardware.TimingController.TCBase*)*(int*)((byte*)app + 6404);
        if (unitNo == 2) return (Hardware.TimingController.TCBase*)*(int*)((byte*)app + 6408);

        return null;
    }

    internal static bool StartTimingUnits(COpto32App* app)
    {
        *(sbyte*)((byte*)app + 7540) = 1;
        // The flag byte at offset 7540 is set before the section is touched. Entering and leaving
        // the critical section at once blocks until any other thread holding it has left, so the
        // controllers start only after that holder has finished.
        _RTL_CRITICAL_SECTION* section = (_RTL_CRITICAL_SECTION*)((byte*)app + 7544);

        EnterCriticalSection(section);
        LeaveCriticalSection(section);
        // Unit 1 is started first. Its result is discarded and the method returns only unit 2's
        // result.
        StartTimingController(app, 1);
        return StartTimingController(app, 2);
    }

    internal static Hardware.Spectrometer.SpectrometerBase* GetSpectrometer(COpto32App* app)
    {
        // Returns the spectrometer pointer held as a 32-bit value at offset 6400; no null check is
        // done here.
        return (Hardware.Spectrometer.SpectrometerBase*)*(int*)((byte*)app + 6400);
    }

    internal static void ExchangeAboutText(CAboutDlg* dialog, CDataExchange* pDX)
    {
        // Binds five dialog control IDs to five string fields that sit 4 bytes apart from offset
        // 116 to 132. The direction of transfer, control to field or field to control, is decided
        // by pDX.
        DDX_Text(pDX, 1074, (PackedHandle*)((byte*)dialog + 116));
        DDX_Text(pDX, 1341, (PackedHandle*)((byte*)dialog + 120));
        DDX_Text(pDX, 1588, (PackedHandle*)((byte*)dialog + 124));
        DDX_Text(pDX, 1083, (PackedHandle*)((byte*)dialog + 128));
        DDX_Text(pDX, 1073, (PackedHandle*)((byte*)dialog + 132));
    }

    internal static AFX_MSGMAP* GetAboutMessageMap(CAboutDlg* dialog) { return GetAboutThisMessageMap(); }

    internal static void ToggleEnabled(COpto32App* app)
    {
        // Any nonzero value becomes 0 and 0 becomes 1, so the field at offset 232 always ends as 0
        // or 1 after one call.
        int enabled = *(int*)((byte*)app + 232) == 0 ? 1 : 0;
        *(int*)((byte*)app + 232) = enabled;
    }

    /// <summary>
    /// Always returns 0 whatever the application state.
    /// </summary>
    internal static int GetStatusCode(COpto32App* app) { return 0; }

    internal static bool ReleaseReadOutCamera(COpto32App* app)
    {
        // The readout camera pointer at offset 7616 is shared with GetReadOutCamera.
        Velsalor.ReadOutCamera* camera = *(Velsalor.ReadOutCamera**)((byte*)app + 7616);

        if (camera != null)
        {
            // DestroyReadOutCamera runs before the memory is freed, as in DeleteReadOutCamera.
            DestroyReadOutCamera(camera);
            // The slot is zeroed after the delete, so a second call finds null and does nothing,
            // and GetReadOutCamera then returns null. The method returns true in both cases.
            delete((void*)camera);
            *(int*)((byte*)app + 7616) = 0;
        }

        return true;
    }

    /// <summary>
    /// Bit 0 of flags decides whether the memory is freed after DestroyReadOutCamera; the pointer is returned even
    /// when it has been deleted.
    /// </summary>
    internal static void* DeleteReadOutCamera(Velsalor.ReadOutCamera* camera, uint flags)
    {
        DestroyReadOutCamera(camera);
        if ((flags & 1U) != 0) delete((void*)camera);
        return camera;
    }

    internal static Velsalor.ReadOutCamera* GetReadOutCamera(COpto32App* app)
    {
        return *(Velsalor.ReadOutCamera**)((byte*)app + 7616);
    }

    internal static bool IsReadOutCameraAttached(COpto32App* app)
    {
        // Tests the byte at offset 7752, the same flag ActivateCameras checks before starting the
        // readout camera.
        return *(byte*)((byte*)app + 7752) != 0;
    }

    internal static bool CanSubtractFrames(COpto32App* app, bool subtraction)
    {
        // Returns true for both values of subtraction.
        return true;
    }

    internal static TimingControllerHandleSlot* AllocTimingControllerHandle(TimingControllerHandleSlot* handle, Opto32.FormTimingController target)
    {
        // GCHandle.Alloc with no type argument makes a normal handle. The form stays reachable
        // until FreeTimingControllerHandle frees it, so every Alloc needs a matching Free.
        IntPtr pointer = (IntPtr)GCHandle.Alloc(target);
        *(void**)handle = pointer.ToPointer();
        return handle;
    }

    [System.Diagnostics.DebuggerStepThrough]
    internal static void FreeTimingControllerHandle(TimingControllerHandleSlot* handle)
    {
        // The slot holds the handle as a 32-bit value. After Free the slot is zeroed, so a freed
        // slot can be told apart from a live one by the zero.
        IntPtr pointer = new IntPtr(*(int*)handle);
        GCHandle gcHandle = (GCHandle)(pointer);
        gcHandle.Free();
        *(int*)handle = 0;
    }

    [System.Diagnostics.DebuggerStepThrough]
    internal static TimingControllerHandleSlot* SetTimingControllerTarget(TimingControllerHandleSlot* handle, Opto32.FormTimingController target)
    {
        IntPtr pointer = new IntPtr(*(int*)handle);
        GCHandle gcHandle = (GCHandle)(pointer);
        // Replaces the form the existing handle refers to without allocating a new handle, so the
        // slot value stays the same.
        gcHandle.Target = target;
        return handle;
    }

    internal static Opto32.FormTimingController GetTimingControllerFromHandle(TimingControllerHandleSlot* handle)
    {
        IntPtr pointer = new IntPtr(*(int*)handle);
        GCHandle gcHandle = (GCHandle)(pointer);
        // The cast throws InvalidCastException if the handle's target is not a
        // FormTimingController.
        return (Opto32.FormTimingController)gcHandle.Target;
    }

    internal static TriggerSetupHandleSlot* AllocTriggerSetupHandle(TriggerSetupHandleSlot* handle, Opto32.FormTriggerSetup target)
    {
        // Works the same way as the timing controller slot: a normal handle that keeps the trigger
        // setup form alive until FreeTriggerSetupHandle.
        IntPtr pointer = (IntPtr)GCHandle.Alloc(target);
        *(void**)handle = pointer.ToPointer();
        return handle;
    }

    [System.Diagnostics.DebuggerStepThrough]
    internal static void FreeTriggerSetupHandle(TriggerSetupHandleSlot* handle)
    {
        // Frees the handle and then zeroes the slot; the slot must not be used again until
        // AllocTriggerSetupHandle fills it.
        IntPtr pointer = new IntPtr(*(int*)handle);
        GCHandle gcHandle = (GCHandle)(pointer);
        gcHandle.Free();
        *(int*)handle = 0;
    }

    [System.Diagnostics.DebuggerStepThrough]
    internal static TriggerSetupHandleSlot* SetTriggerSetupTarget(TriggerSetupHandleSlot* handle, Opto32.FormTriggerSetup target)
    {
        IntPtr pointer = new IntPtr(*(int*)handle);
        GCHandle gcHandle = (GCHandle)(pointer);
        // Keeps the same handle and slot value and changes only the referenced form.
        gcHandle.Target = target;
        return handle;
    }

    internal static Opto32.FormTriggerSetup GetTriggerSetupFromHandle(TriggerSetupHandleSlot* handle)
    {
        IntPtr pointer = new IntPtr(*(int*)handle);
        GCHandle gcHandle = (GCHandle)(pointer);
        // The cast throws InvalidCastException if the target is not a FormTriggerSetup.
        // GetTriggerSetupTarget below reads the slot in the same way.
        Opto32.FormTriggerSetup form = (Opto32.FormTriggerSetup)(gcHandle.Target);
        return form;
    }

    internal static Opto32.FormTriggerSetup GetTriggerSetupTarget(TriggerSetupHandleSlot* handle)
    {
        IntPtr pointer = new IntPtr(*(int*)handle);
        GCHandle gcHandle = (GCHandle)(pointer);
        return (Opto32.FormTriggerSetup)gcHandle.Target;
    }

    /// <summary>
    /// Deletes the block whose pointer is in the buffer's first field; the field itself is not
    /// cleared.
    /// </summary>
    internal static void FreeBuffer(std.CStringAuxBuffer* buffer) { delete(*(void**)buffer); }

    internal static void ClearRange(PointerVector* vector)
    {
        // The vector keeps its begin, end and capacity-end pointers at offsets 12, 16 and 20, with
        // 4-byte elements. A null begin means no storage, so only the zeroing below runs.
        PackedHandle* first = *(PackedHandle**)((byte*)vector + 12);
        if (first != null)
        {
            PackedHandle* last = *(PackedHandle**)((byte*)vector + 16);
            PackedHandle* current = first;
            if (current != last)
                do
                {
                    // Each element is destroyed with DestroyHandle before the block holding it is freed.
                    DestroyHandle(current);
                    current = (PackedHandle*)((byte*)current + 4);
                } while (current != last)
            ;

            // The block is freed from the begin pointer after every element in [begin, end) has
            // been destroyed.
            delete(*(void**)((byte*)vector + 12));
        }

        *(int*)((byte*)vector + 12) = 0;
        *(int*)((byte*)vector + 16) = 0;
        *(int*)((byte*)vector + 20) = 0;
    }

    /// <summary>
    /// Deletes the pointer in the node's first field without clearing it.
    /// </summary>
    internal static void FreeStorage(std.CStringAuxNode* node) { delete(*(void**)node); }

    internal static void DestroyRange(PointerVector* vector, PackedHandle* _First, PackedHandle* _Last)
    {
        PackedHandle* current = _First;
        // Destroys the half-open range [_First, _Last) in 4-byte steps; equal pointers destroy
        // nothing. _Last must be reachable from _First in whole 4-byte steps.
        if (_First != _Last)
            do
            {
                DestroyHandle(current);
                current = (PackedHandle*)((byte*)current + 4);
            } while (current != _Last)
        ;
    }

    /// <summary>
    /// The count is ignored and the whole block is released with one delete.
    /// </summary>
    internal static void DeallocateElements(Allocator3* allocator, PackedHandle* _Ptr, uint count) { delete((void*)_Ptr); }

    internal static int AppendString(CharBuffer* _Dest, sbyte* _Source)
    {
        // The destination is treated as a 512-byte buffer that already holds a null-terminated
        // string. The return value is strcat_s's error code, 0 on success.
        return strcat_s((sbyte*)_Dest, 512u, _Source);
    }

    internal static int CopyString(CharBuffer256* _Dest, sbyte* _Source)
    {
        // The destination is treated as a 256-byte buffer; the return value is strcpy_s's error
        // code, 0 on success.
        return strcpy_s((sbyte*)_Dest, 256u, _Source);
    }

    internal static void DestroyElements(PackedHandle* _First, PackedHandle* _Last, Allocator3* _Al)
    {
        PackedHandle* current = _First;
        // Same half-open walk as DestroyRange; the allocator argument plays no part.
        if (_First != _Last)
            do
            {
                DestroyHandle(current);
                current = (PackedHandle*)((byte*)current + 4);
            } while (current != _Last)
        ;
    }

    internal static std._Nonscalar_ptr_iterator_tag GetIteratorTag(PackedHandle** first, PackedHandle** last)
    {
        // The returned tag carries no data; only its type matters to callers that pick an overload
        // by it.
        return default(std._Nonscalar_ptr_iterator_tag);
    }

    internal static void DestroyElementsTagged(PackedHandle* _First, PackedHandle* _Last, Allocator3* _Al, std._Nonscalar_ptr_iterator_tag tag)
    {
        // Advances _First itself rather than a copy, stepping 4 bytes until it equals _Last.
        if (_First != _Last)
            do
            {
                DestroyHandle(_First);
                _First = (PackedHandle*)((byte*)_First + 4);
            } while (_First != _Last)
        ;
    }

    internal static void DestroyElement(Allocator3* allocator, PackedHandle* _Ptr) { DestroyHandle(_Ptr); }

    internal static void DestroyObject(PackedHandle* _Ptr) { DestroyHandle(_Ptr); }

    /// <summary>
    /// Bit 0 of flags selects whether the object's memory is freed after DestroyHandle runs.
    /// </summary>
    internal static void* DeleteHandle(PackedHandle* item, uint flags)
    {
        DestroyHandle(item);
        if ((flags & 1U) != 0) delete((void*)item);
        return item;
    }

    internal static int GetComboItemCount(CComboBox* comboBox)
    {
        // Sends message 326 with zero parameters to the window handle stored at offset 32 of the
        // combo box and returns SendMessageA's result unchanged.
        int count = SendMessageA(
            *(int*)((byte*)comboBox + 32),
            326u,
            0U,
            0
        );

        return count;
    }

    /// <summary>
    /// The document pointer is stored as a 32-bit value at offset 84; the vertical profile uses the
    /// same offsets from 84 to 124.
    /// </summary>
    internal static void SetHProfileDocument(CHProfile32Doc* profile, COpto32Doc* document)
    {
        *(int*)((byte*)profile + 84) = (int)document;
    }

    internal static void SetHProfileLive(CHProfile32Doc* profile, int live)
    {
        *(int*)((byte*)profile + 88) = live;
    }

    internal static int GetHProfileFlag(CHProfile32Doc* profile)
    {
        return *(int*)((byte*)profile + 116);
    }

    /// <summary>
    /// Sets the field at offset 124 to 1; nothing in these helpers clears it again.
    /// </summary>
    internal static void MarkHProfileDirty(CHProfile32Doc* profile)
    {
        *(int*)((byte*)profile + 124) = 1;
    }

    /// <summary>
    /// Same layout as the horizontal profile: document at offset 84, live flag at 88, flag at 116,
    /// dirty marker at 124.
    /// </summary>
    internal static void SetVProfileDocument(CVProfile32Doc* profile, COpto32Doc* document)
    {
        *(int*)((byte*)profile + 84) = (int)document;
    }

    internal static void SetVProfileLive(CVProfile32Doc* profile, int live)
    {
        *(int*)((byte*)profile + 88) = live;
    }

    internal static int GetVProfileFlag(CVProfile32Doc* profile)
    {
        return *(int*)((byte*)profile + 116);
    }

    internal static void MarkVProfileDirty(CVProfile32Doc* profile)
    {
        *(int*)((byte*)profile + 124) = 1;
    }

    /// <summary>
    /// Allocates 17920 bytes and constructs the document with ConstructOpto32Doc; if construction throws, the raw
    /// block is released through the unwind helper before the exception is rethrown.
    /// </summary>
    internal static CObject* CreateOpto32Document()
    {
        COpto32Doc* document = (COpto32Doc*)(@new(17920u));
        try
        {
            // If @new returns null, no constructor runs and the method returns null.
            if (document != null) return (CObject*)ConstructOpto32Doc(document);
            return null;
        }

        catch
        {
            // DeleteBuffer is passed as the unwind callback so the 17920-byte block is released
            // before the exception leaves the method.
            ___CxxCallUnwindDelDtor((delegate*<void*, void>)&DeleteBuffer, (void*)document);
            throw;
        }
    }

    internal static CRuntimeClass* GetOpto32DocBaseClass() { return GetDocumentClass(); }

    internal static AFX_MSGMAP* GetOpto32MessageMap(COpto32Doc* document) { return GetOpto32DocThisMessageMap(); }

    internal static void ApplyImageFilter(COpto32Doc* document)
    {
        // The filter mode at offset 12252 picks the filter applied to the image at offset 3784.
        // Mode 1 passes the gamma value at 12256. Mode 2 passes the three window values at 12264,
        // 12266 and 12268. Any other mode leaves the image unchanged.
        switch (*(short*)((byte*)document + 12252))
        {
            case 0:
            {
                ApplyLinearFilter((CDib*)((byte*)document + 3784));
                break;
            }
            case 1:
            {
                ApplyGammaFilter((CDib*)((byte*)document + 3784), *(double*)((byte*)document + 12256));
                break;
            }
            case 2:
            {
                ApplyWindowFilter(
                    (CDib*)((byte*)document + 3784),
                    *(short*)((byte*)document + 12264),
                    *(ushort*)((byte*)document + 12266),
                    *(short*)((byte*)document + 12268)
                );

                break;
            }
        }
    }

    internal static int OnNewOpto32Document(COpto32Doc* document)
    {
        int result;
        // Any nonzero result from the base handler is normalised to 1 and zero stays 0.
        if (OnNewDocumentBase((CDocument*)document) != 0) result = 1;
        else
        {
            result = 0;
        }

        return result;
    }

    /// <summary>
    /// Walks the four region slots from offset 17848. A slot of zero is skipped, and the walk stops
    /// early when UpdateRegion returns 0 for an active slot.
    /// </summary>
    internal static void UpdateRegions(COpto32Doc* document, int scaling, int update_roi)
    {
        int index = 0;
        int* region = (int*)((byte*)document + 17848);
        // Example with slots [0, 5, 7, 9] where UpdateRegion returns 0 for slot 2. Slot 0 is
        // skipped, slot 1 updates, and slot 2 updates, returns 0 and ends the walk, so slot 3 is
        // never visited. Index is passed as a short region number.
        while (*region == 0 || UpdateRegion(document, (short)index, scaling, update_roi) != 0)
        {
            index++;
            region++;
            if (index >= 4) break;
        }
    }

    internal static void ApplyRoiToModuleState(COpto32Doc* document)
    {
        // The ROI is chosen by the ushort index at offset 12324, with 24-byte ROIs starting at
        // offset 12276. For example index 1 copies from offset 12300 into offset 184 of the
        // application object taken from the module state.
        CopyRoi(
            (Roi*)(*(int*)((byte*)AfxGetModuleState() + 4) + 184),
            (Roi*)((byte*)document + *(ushort*)((byte*)document + 12324) * 24 + 12276)
        );
    }

    internal static void ApplyRoiToAltState(COpto32Doc* document)
    {
        // Uses the same ROI selection as ApplyRoiToModuleState but copies into offset 208 of the
        // application object.
        CopyRoi(
            (Roi*)(*(int*)((byte*)AfxGetModuleState() + 4) + 208),
            (Roi*)((byte*)document + *(ushort*)((byte*)document + 12324) * 24 + 12276)
        );
    }

    internal static int CloseGrabberAndDocument(COpto32Doc* document, CFrameWnd* pFrame)
    {
        // PrepareToCloseFrame always runs, whether or not the grabber is active.
        PrepareToCloseFrame(document);
        // When the field at offset 17788 is nonzero, the grabber is stopped, the document is told
        // acquisition has stopped and the grabber lock is released. The 500 ms sleep comes before
        // the base close check.
        if (*(int*)((byte*)document + 17788) != 0)
        {
            OptoFGrabberStop();
            COpto32App* app = *(COpto32App**)((byte*)AfxGetModuleState() + 4);
            if (app != null) ClearPendingState(app);
            OnAcquisitionStopped(document);
            OptoFGrabberLock(0);
            Sleep(500u);
        }

        return CanCloseFrameBase((CDocument*)document, pFrame);
    }

    internal static int GetRegionIndex(COpto32Doc* document, uint unitNo)
    {
        // Unit numbers are 1-based. With three stored regions, unitNo 3 returns element 2, while
        // unitNo 4 and unitNo 0 return -1.
        if (unitNo > 0)
        {
            std.IntVector* regions = (std.IntVector*)((byte*)document + 17796);
            if (unitNo <= (uint)((*(int*)((byte*)regions + 16) - *(int*)((byte*)regions + 12)) >> 2))
                return *ElementAt(regions, unitNo - 1);
        }

        return -1;
    }

    internal static int OpenDocumentFile(COpto32Doc* document, sbyte* lpszPathName)
    {
        int result;
        // Normalises the base open result to 1 or 0, as OnNewOpto32Document does.
        if (OnOpenDocumentBase((CDocument*)document, lpszPathName) != 0) result = 1;
        else
        {
            result = 0;
        }

        return result;
    }

    internal static void ResetDocument(COpto32Doc* document)
    {
        ResetDocumentContents(document);
    }

    internal static Double GaussianValue(COpto32Doc* document, Double xk, Double A, Double mu, Double sigma, Double C)
    {
        Double offset = xk - mu;
        // Computes the Gaussian A/(sqrt(6.28318)·sigma)·exp(-(xk-mu)²/(2·sigma²)) + C. With A=1,
        // sigma=1 and C=0 the value is about 0.3989 at xk=mu and about 0.2420 at xk=mu+1. A sigma
        // of 0 gives NaN.
        return (Math.Exp(-(offset * offset / (sigma * 2 * sigma))) * (A / (Math.Sqrt(6.28318) * sigma))) + C;
    }

    internal static void SetDocumentTitle(COpto32Doc* document, sbyte* lpszTitle)
    {
        SetTitleBase((CDocument*)document, lpszTitle);
        // Every region is refreshed with scaling and update_roi both set to 1 after the title
        // changes.
        UpdateRegions(document, 1, 1);
    }

    internal static void LockDocument(COpto32Doc* document)
    {
        // The critical section at offset 12064 is reentrant for the owning thread. Every
        // LockDocument needs a matching UnlockDocument on the same thread.
        EnterCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)document + 12064));
    }

    internal static void UnlockDocument(COpto32Doc* document)
    {
        LeaveCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)document + 12064));
    }

    internal static ImageInformation* GetImageInformation(COpto32Doc* document)
    {
        // Returns a pointer into the document itself, valid only while the document lives; nothing
        // is copied.
        return (ImageInformation*)((byte*)document + 17888);
    }

    internal static std.IntIterator* GetBeginIterator(std.IntVector* vector, std.IntIterator* iterator)
    {
        int* first = *(int**)((byte*)vector + 12);
        *(int*)iterator = 0;
        // If begin is above end, _invalid_parameter_noinfo is called before the iterator is
        // filled. The iterator takes the vector's first word as its container tag and begin as its
        // position.
        if ((uint)first > (uint)(*(int*)((byte*)vector + 16))) _invalid_parameter_noinfo();
        *(int*)iterator = *(int*)vector;
        *(int**)((byte*)iterator + 4) = first;
        return iterator;
    }

    internal static std.IntIterator* GetEndIterator(std.IntVector* vector, std.IntIterator* iterator)
    {
        int* last = *(int**)((byte*)vector + 16);
        *(int*)iterator = 0;
        // Applies the same begin ≤ end check as GetBeginIterator, then positions the iterator at
        // end.
        if ((uint)(*(int*)((byte*)vector + 12)) > (uint)last) _invalid_parameter_noinfo();
        *(int*)iterator = *(int*)vector;
        *(int**)((byte*)iterator + 4) = last;
        return iterator;
    }

    internal static uint GetElementCount(std.IntVector* vector)
    {
        // The element count is the byte distance divided by 4. For example begin 0x1000 and end
        // 0x1010 give 4.
        return (uint)((*(int*)((byte*)vector + 16) - *(int*)((byte*)vector + 12)) >> 2);
    }

    internal static std.IntIterator* ResetIterator(std.IntIterator* iterator)
    {
        *(int*)iterator = 0;
        *(int*)((byte*)iterator + 4) = 0;
        return iterator;
    }

    internal static bool IsIteratorNotEqual(std.IntConstIterator* iterator, std.IntConstIterator* _Right)
    {
        // A null container tag counts as invalid, and so does a tag different from the right-hand
        // iterator's tag. Both cases call _invalid_parameter_noinfo before the positions are
        // compared.
        uint container = (uint)(*(int*)iterator);
        int valid;
        if (container == 0U) valid = 0;
        else
        {
            valid = 1;
        }

        if ((sbyte)valid == 0 || (int)container != *(int*)_Right) _invalid_parameter_noinfo();
        return !(*(int*)((byte*)iterator + 4) == *(int*)((byte*)_Right + 4));
    }

    internal static ElementIterator* ResetPair(ElementIterator* iterator)
    {
        *(int*)iterator = 0;
        *(int*)((byte*)iterator + 4) = 0;
        return iterator;
    }

    internal static bool IsPairNotEqual(ElementIteratorBase* iterator, ElementIteratorBase* _Right)
    {
        uint container = (uint)(*(int*)iterator);
        int valid;
        if (container == 0U) valid = 0;
        else
        {
            valid = 1;
        }

        // Applies the same container check as IsIteratorNotEqual before comparing positions.
        if ((sbyte)valid == 0 || (int)container != *(int*)_Right) _invalid_parameter_noinfo();
        return !(*(int*)((byte*)iterator + 4) == *(int*)((byte*)_Right + 4));
    }

    internal static void FreeHolder(std.IntAuxHolder* holder)
    {
        delete(*(void**)holder);
    }

    internal static uint GetCapacity(std.IntVector* vector)
    {
        uint first = *(uint*)((byte*)vector + 12);
        int capacity;
        if (first == 0U) capacity = 0;
        else
        {
            // A null begin means no storage and a capacity of 0. Otherwise the capacity is
            // (capacity-end − begin)/4, so a block of 40 bytes gives 10.
            capacity = (*(int*)((byte*)vector + 20) - (int)first) >> 2;
        }

        return (uint)capacity;
    }

    /// <summary>
    /// All three pointers are overwritten without freeing, so this must run only on a vector that
    /// owns no block. A request for 0 leaves the vector empty and returns false.
    /// </summary>
    internal static bool ReserveCapacity(std.IntVector* vector, uint _Capacity)
    {
        *(int*)((byte*)vector + 12) = 0;
        *(int*)((byte*)vector + 16) = 0;
        *(int*)((byte*)vector + 20) = 0;
        if (_Capacity == 0U) return false;
        // 1073741823 is the largest count whose byte size, times 4, still fits in 32 bits; larger
        // requests go to ThrowLengthError.
        if (1073741823u < _Capacity) ThrowLengthError();
        // For a capacity of 10 the block spans 40 bytes. Begin and end both point at its start, so
        // the size is 0, and capacity-end points 40 bytes past the start.
        int* storage = (int*)(AllocateElements((std.IntAllocator*)((byte*)vector + 8), _Capacity));
        *(int**)((byte*)vector + 12) = storage;
        *(int**)((byte*)vector + 16) = storage;
        *(int**)((byte*)vector + 20) = (int*)(((int)_Capacity * 4) + (byte*)storage);
        return true;
    }

    internal static void ReleaseStorage(std.IntVector* vector)
    {
        uint storage = *(uint*)((byte*)vector + 12);
        // After the pointers are zeroed, a second call finds a null begin and only zeroes them
        // again.
        if (storage != 0U) delete((void*)storage);
        *(int*)((byte*)vector + 12) = 0;
        *(int*)((byte*)vector + 16) = 0;
        *(int*)((byte*)vector + 20) = 0;
    }

    internal static int* FillRange(std.IntVector* vector, int* _Ptr, uint _Count, int* _Val)
    {
        uint remaining = _Count;
        int* current = _Ptr;
        // The value is read through _Val on every step. A count of 0 writes nothing and returns
        // _Ptr unchanged; a count of 3 fills three ints and returns _Ptr + 3.
        if (0U < _Count)
            do
            {
                *current = *_Val;
                --remaining;
                current++;
            } while (remaining > 0)
        ;

        return (int*)(((int)(_Count * 4U)) + (byte*)_Ptr);
    }

    internal static std.IntAuxHolder* AllocateHolder(std.IntAuxHolder* holder, std.IntAllocator* _Al)
    {
        // Allocates a 4-byte block that points back at the holder and stores the block in the
        // holder's first field. If @new returns null, the holder gets null.
        void* _Ptr_container = @new(4u);
        std._Aux_cont* container;
        try
        {
            if (_Ptr_container != null)
            {
                *(std.IntAuxHolder**)_Ptr_container = holder;
                container = (std._Aux_cont*)_Ptr_container;
            }
            else
            {
                container = null;
            }
        }

        catch
        {
            delete(_Ptr_container, _Ptr_container);
            throw;
        }

        *(std._Aux_cont**)holder = container;
        return holder;
    }

    internal static void FreeRangeHolder(std.IntRangeHolder* holder) { delete(*(void**)holder); }

    internal static std.IntAllocator* GetAllocatorCopy(std.IntAllocator* allocator)
    {
        // The allocator has no state, so the same pointer is returned; AssignAllocator likewise
        // ignores other.
        return allocator;
    }

    internal static std.IntAllocator* AssignAllocator(std.IntAllocator* allocator, std.IntAllocator* other)
    {
        return allocator;
    }

    internal static std.IntIterator* ResetIteratorAt(std.IntIterator* iterator, int* _Ptr, std._Container_base_aux* _Pvector)
    {
        *(int*)iterator = 0;
        // _Ptr must lie in [begin, end] of the container proxy, and the proxy must not be null;
        // otherwise _invalid_parameter_noinfo is called. The container tag is copied only after
        // this check.
        if (_Pvector == null || (uint)(*(int*)((byte*)_Pvector + 12)) > (uint)_Ptr || (uint)_Ptr > (uint)(*(int*)((byte*)_Pvector + 16)))
            _invalid_parameter_noinfo();
        *(int*)iterator = *(int*)_Pvector;
        *(int**)((byte*)iterator + 4) = _Ptr;
        return iterator;
    }

    internal static std.IntConstIterator* ResetRawIterator(std.IntConstIterator* iterator)
    {
        *(int*)iterator = 0;
        *(int*)((byte*)iterator + 4) = 0;
        return iterator;
    }

    internal static bool IsRawIteratorEqual(std.IntConstIterator* iterator, std.IntConstIterator* _Right)
    {
        uint container = (uint)(*(int*)iterator);
        int valid;
        if (container == 0U) valid = 0;
        else
        {
            valid = 1;
        }

        if ((sbyte)valid == 0 || (int)container != *(int*)_Right) _invalid_parameter_noinfo();
        // Applies the same container check as the not-equal helpers, then returns true when both
        // positions match.
        return *(int*)((byte*)iterator + 4) == *(int*)((byte*)_Right + 4);
    }

    internal static ElementIteratorBase* ResetHandlePair(ElementIteratorBase* iterator)
    {
        *(int*)iterator = 0;
        *(int*)((byte*)iterator + 4) = 0;
        return iterator;
    }

    internal static bool IsHandlePairEqual(ElementIteratorBase* iterator, ElementIteratorBase* _Right)
    {
        uint container = (uint)(*(int*)iterator);
        int valid;
        if (container == 0U) valid = 0;
        else
        {
            valid = 1;
        }

        if ((sbyte)valid == 0 || (int)container != *(int*)_Right) _invalid_parameter_noinfo();
        return *(int*)((byte*)iterator + 4) == *(int*)((byte*)_Right + 4);
    }

    internal static std.IntNullHolder* ResetNullHolder(std.IntNullHolder* holder)
    {
        *(int*)holder = 0;
        return holder;
    }

    internal static std.IntSentinel* ResetSentinel(std.IntSentinel* sentinel)
    {
        *(int*)sentinel = 0;
        return sentinel;
    }

    internal static uint GetMaxSize(std.IntVector* vector)
    {
        // This limit matches the largest count ReserveCapacity accepts.
        return 1073741823u;
    }

    internal static void NoOpRangeAssign(std.IntVector* vector, int* _First, int* _Last)
    {
    }

    internal static std.IntRangeHolder* AllocateRangeHolder(std.IntRangeHolder* holder, std.IntAllocator* _Al)
    {
        // Follows the same pattern as AllocateHolder: a 4-byte block holding a back pointer,
        // stored in the holder's first field.
        void* _Ptr_container = @new(4u);
        std._Aux_cont* container;
        try
        {
            if (_Ptr_container != null)
            {
                *(std.IntRangeHolder**)_Ptr_container = holder;
                container = (std._Aux_cont*)_Ptr_container;
            }
            else
            {
                container = null;
            }
        }

        catch
        {
            delete(_Ptr_container, _Ptr_container);
            throw;
        }

        *(std._Aux_cont**)holder = container;
        return holder;
    }

    internal static void FreeAllocation(std.IntAllocator* allocator, int* _Ptr, uint count)
    {
        // The count is ignored and the whole block is freed.
        delete((void*)_Ptr);
    }

    internal static std.IntIterator* AdvanceIterator(std.IntIterator* iterator, int _Off)
    {
        // Moves the iterator by _Off elements and returns the same iterator.
        AdvanceIntIterator((std.IntConstIterator*)iterator, _Off);
        return iterator;
    }

    internal static std.IntConstIterator* ResetRawIteratorAt(std.IntConstIterator* iterator, int* _Ptr, std._Container_base_aux* _Pvector)
    {
        *(int*)iterator = 0;
        if (_Pvector == null || (uint)(*(int*)((byte*)_Pvector + 12)) > (uint)_Ptr || (uint)_Ptr > (uint)(*(int*)((byte*)_Pvector + 16)))
            _invalid_parameter_noinfo();
        *(int*)iterator = *(int*)_Pvector;
        *(int**)((byte*)iterator + 4) = _Ptr;
        return iterator;
    }

    internal static int GetRawIteratorDistance(std.IntConstIterator* iterator, std.IntConstIterator* _Right)
    {
        uint container = (uint)(*(int*)iterator);
        int valid;
        if (container == 0U) valid = 0;
        else
        {
            valid = 1;
        }

        if ((sbyte)valid == 0 || (int)container != *(int*)_Right) _invalid_parameter_noinfo();
        // The result is the signed element distance from _Right to this iterator. Positions 0x1010
        // and 0x1000 give 4, and the reversed order gives -4.
        return (*(int*)((byte*)iterator + 4) - *(int*)((byte*)_Right + 4)) >> 2;
    }

    internal static uint GetAllocatorMaxSize(std.IntAllocator* allocator)
    {
        return 1073741823u;
    }

    internal static void FillAllocated(int* _First, uint _Count, int* _Val, std.IntAllocator* _Al)
    {
        uint remaining = _Count;
        int* current = _First;
        // Matches FillRange except that nothing is returned.
        if (0U < _Count)
            do
            {
                *current = *_Val;
                --remaining;
                current++;
            } while (remaining > 0)
        ;
    }

    internal static void NoOpAllocatedRange(int* _First, int* _Last, std.IntAllocator* _Al)
    {
    }

    internal static int* MoveRangeForward(std.IntVector* vector, int* _First, int* _Last, int* _Ptr)
    {
        int size;
        // Copies [_First, _Last) to _Ptr with memmove_s, so overlapping ranges are handled. Three
        // ints copy 12 bytes and the return value is _Ptr + 3. An empty range skips the copy.
        uint count = (uint)((int)((byte*)_Last - (byte*)_First) >> 2);
        size = (int)count * 4;
        int* end = (int*)(size + (byte*)_Ptr);
        if (count > 0)
            memmove_s(_Ptr, (uint)size, _First, (uint)size);
        return end;
    }

    internal static void FillIntRange(int* _First, int* _Last, int* _Val)
    {
        int* current = _First;
        // Fills [_First, _Last) with *_Val; equal pointers write nothing.
        if (_First != _Last)
            do
            {
                *current = *_Val;
                current++;
            } while (current != _Last)
        ;
    }

    internal static int* MoveRangeBackward(int* _First, int* _Last, int* _Dest)
    {
        int size;
        int* start;
        int count = ((int)((byte*)_Last - (byte*)_First) >> 2);
        size = count * 4;
        // Copies so the range ends at _Dest and returns its new start. Two ints with _Dest at
        // 0x2008 land at 0x2000, and 0x2000 is returned.
        start = (int*)((byte*)_Dest - size);
        if (count > 0)
            memmove_s(start, (uint)size, _First, (uint)size);
        return start;
    }

    internal static AllocatorRef* CopyAllocatorRef(AllocatorRef* reference, std.IntAllocator* _Al)
    {
        return reference;
    }

    internal static std._Scalar_ptr_iterator_tag GetScalarIteratorTag(int** first, int** last)
    {
        // The tag value carries no data; only its type is used to choose FillScalarRange.
        return default(std._Scalar_ptr_iterator_tag);
    }

    internal static void FillScalarRange(
        int* _First, uint _Count, int* _Val, std.IntAllocator* _Al, std._Scalar_ptr_iterator_tag iteratorTag,
        std._Range_checked_iterator_tag checkedTag)
    {
        uint remaining = _Count;
        int* current = _First;
        // The two tag parameters do not affect the loop, which writes *_Val into _Count ints from
        // _First.
        if (0U < _Count)
            do
            {
                *current = *_Val;
                --remaining;
                current++;
            } while (remaining > 0)
        ;
    }

    internal static void NoOpScalarRange(int* _First, int* _Last, std.IntAllocator* _Al, std._Scalar_ptr_iterator_tag iteratorTag)
    {
    }

    internal static int* CopyIntRange(int* _First, int* _Last, int* _Dest, std.IntAllocator* _Al)
    {
        int size;
        // Works the same way as MoveRangeForward: copies [_First, _Last) to _Dest and returns the
        // end of the copied range.
        uint count = (uint)((int)((byte*)_Last - (byte*)_First) >> 2);
        size = (int)count * 4;
        int* end = (int*)(size + (byte*)_Dest);
        if (count > 0u)
            memmove_s(_Dest, (uint)size, _First, (uint)size);
        return end;
    }

    internal static int* GetIteratorPointer(int** _It)
    {
        return *_It;
    }

    internal static void FillIntRangeDirect(int* _First, int* _Last, int* _Val)
    {
        // Advances _First itself and writes *_Val until it reaches _Last.
        if (_First != _Last)
            do
            {
                *_First = *_Val;
                _First++;
            } while (_First != _Last)
        ;
    }

    internal static std.random_access_iterator_tag* GetRandomAccessTag(std.random_access_iterator_tag* tag, int** first,
        int** last)
    {
        // Returns the tag pointer it was given; first and last are not read.
        return tag;
    }
}
