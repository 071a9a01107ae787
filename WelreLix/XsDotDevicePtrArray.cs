/*
 * Wraps a native array of device pointers in a managed object, keeping its own native handle
 * beside the base class's upcast handle. Constructors create the native array and mark it owned,
 * and Dispose deletes it only while it is owned.
 */
namespace WelreLix {
using System;
using System.Runtime.InteropServices;

public class XsDotDevicePtrArray : XsDotDevicePtrArrayImpl {
  private HandleRef swigCPtr;

  /// <summary>
  /// The base gets the upcast pointer and this class keeps the raw one, so both refer to the same
  /// native object.
  /// </summary>
  internal XsDotDevicePtrArray(IntPtr cPtr, bool cMemoryOwn) : base(cyvotiadot_pc_sdkPINVOKE.XsDotDevicePtrArray_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(XsDotDevicePtrArray obj) {
    // A null wrapper maps to a zero handle, so native calls receive a null pointer.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          // Ownership is cleared before the delete, so a repeated Dispose cannot free the array
          // twice.
          swigCMemOwn = false;
          cyvotiadot_pc_sdkPINVOKE.delete_XsDotDevicePtrArray(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public XsDotDevicePtrArray(uint sz, SWIGTYPE_p_p_XsDotDevice src) : this(cyvotiadot_pc_sdkPINVOKE.new_XsDotDevicePtrArray__SWIG_0(sz, SWIGTYPE_p_p_XsDotDevice.getCPtr(src)), true) {
  }

  public XsDotDevicePtrArray(uint sz) : this(cyvotiadot_pc_sdkPINVOKE.new_XsDotDevicePtrArray__SWIG_1(sz), true) {
  }

  public XsDotDevicePtrArray() : this(cyvotiadot_pc_sdkPINVOKE.new_XsDotDevicePtrArray__SWIG_2(), true) {
  }

  public XsDotDevicePtrArray(XsDotDevicePtrArray other) : this(cyvotiadot_pc_sdkPINVOKE.new_XsDotDevicePtrArray__SWIG_3(XsDotDevicePtrArray.getCPtr(other)), true) {
    // A native error from the copy is stored as pending and rethrown here as a managed exception.
    if (cyvotiadot_pc_sdkPINVOKE.SWIGPendingException.Pending) throw cyvotiadot_pc_sdkPINVOKE.SWIGPendingException.Retrieve();
  }

  public XsDotDevicePtrArray(SWIGTYPE_p_p_XsDotDevice ref_, uint sz, XsDataFlags flags) : this(cyvotiadot_pc_sdkPINVOKE.new_XsDotDevicePtrArray__SWIG_4(SWIGTYPE_p_p_XsDotDevice.getCPtr(ref_), sz, (int)flags), true) {
  }

}

}
