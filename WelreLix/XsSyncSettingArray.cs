/*
 * Wraps a native array of sync settings in a managed class. Each public constructor asks the
 * native library for a new array and marks it as owned. The upcast pointer goes to the base
 * wrapper, while this class keeps its own pointer so that Dispose can delete the array.
 */
using System;
using System.Runtime.InteropServices;

namespace WelreLix {
public class XsSyncSettingArray : XsSyncSettingArrayImpl {
  /// <summary>
  /// Native pointer of this derived type; the base class holds the upcast form.
  /// </summary>
  private HandleRef swigCPtr;

  internal XsSyncSettingArray(IntPtr cPtr, bool cMemoryOwn) : base(cyvotiadot_pc_sdkPINVOKE.XsSyncSettingArray_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(XsSyncSettingArray obj) {
    // A null wrapper maps to a zero handle, so a native pointer is passed either way.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  protected override void Dispose(bool disposing) {
    lock(this) {
      // The array is deleted only when owned, but the handle is zeroed either way, so a repeated
      // Dispose skips this block.
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          cyvotiadot_pc_sdkPINVOKE.delete_XsSyncSettingArray(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public XsSyncSettingArray(uint sz, XsSyncSetting src) : this(cyvotiadot_pc_sdkPINVOKE.new_XsSyncSettingArray__SWIG_0(sz, XsSyncSetting.getCPtr(src)), true) {
  }

  public XsSyncSettingArray(uint sz) : this(cyvotiadot_pc_sdkPINVOKE.new_XsSyncSettingArray__SWIG_1(sz), true) {
  }

  public XsSyncSettingArray() : this(cyvotiadot_pc_sdkPINVOKE.new_XsSyncSettingArray__SWIG_2(), true) {
  }

  public XsSyncSettingArray(XsSyncSettingArray other) : this(cyvotiadot_pc_sdkPINVOKE.new_XsSyncSettingArray__SWIG_3(XsSyncSettingArray.getCPtr(other)), true) {
    // The native copy can record a pending error rather than throw; it is rethrown here once
    // construction returns.
    if (cyvotiadot_pc_sdkPINVOKE.SWIGPendingException.Pending) throw cyvotiadot_pc_sdkPINVOKE.SWIGPendingException.Retrieve();
  }

  public XsSyncSettingArray(XsSyncSetting ref_, uint sz, XsDataFlags flags) : this(cyvotiadot_pc_sdkPINVOKE.new_XsSyncSettingArray__SWIG_4(XsSyncSetting.getCPtr(ref_), sz, (int)flags), true) {
  }

}
}
