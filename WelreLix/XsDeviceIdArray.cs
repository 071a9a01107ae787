/*
 * Wraps a native array of device IDs in a managed object that keeps a pointer to it and frees it
 * on disposal when it owns the memory. Each public constructor builds the array through a native
 * call and claims ownership, while the internal constructor gives the base class an upcast
 * pointer.
 */
namespace WelreLix {

using System;
using System.Runtime.InteropServices;

public class XsDeviceIdArray : XsDeviceIdArrayImpl {
  private HandleRef swigCPtr;

  internal XsDeviceIdArray(IntPtr cPtr, bool cMemoryOwn) : base(cyvotiadot_pc_sdkPINVOKE.XsDeviceIdArray_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(XsDeviceIdArray obj) {
    // A null wrapper becomes a zero handle, so native calls receive a null pointer.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  protected override void Dispose(bool disposing) {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if(swigCMemOwn) {
          // Ownership is cleared before the native delete, and the handle is zeroed afterwards, so
          // a repeated Dispose frees nothing twice.
          swigCMemOwn = false;
          cyvotiadot_pc_sdkPINVOKE.delete_XsDeviceIdArray(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public XsDeviceIdArray(uint sz, XsDeviceId src) : this(cyvotiadot_pc_sdkPINVOKE.new_XsDeviceIdArray__SWIG_0(sz, XsDeviceId.getCPtr(src)), true) {
  }

  public XsDeviceIdArray(uint sz) : this(cyvotiadot_pc_sdkPINVOKE.new_XsDeviceIdArray__SWIG_1(sz), true) {
  }

  public XsDeviceIdArray() : this(cyvotiadot_pc_sdkPINVOKE.new_XsDeviceIdArray__SWIG_2(), true) {
  }

  public XsDeviceIdArray(XsDeviceIdArray other) : this(cyvotiadot_pc_sdkPINVOKE.new_XsDeviceIdArray__SWIG_3(XsDeviceIdArray.getCPtr(other)), true) {
    // Throws any error the native copy recorded.
    if (cyvotiadot_pc_sdkPINVOKE.SWIGPendingException.Pending) throw cyvotiadot_pc_sdkPINVOKE.SWIGPendingException.Retrieve();
  }

  public XsDeviceIdArray(XsDeviceId ref_, uint sz, XsDataFlags flags) : this(cyvotiadot_pc_sdkPINVOKE.new_XsDeviceIdArray__SWIG_4(XsDeviceId.getCPtr(ref_), sz, (int)flags), true) {
  }

}

}
