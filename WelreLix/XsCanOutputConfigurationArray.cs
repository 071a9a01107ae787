/*
 * Wraps a native array of CAN output configurations as a managed object, calling native functions
 * through P/Invoke. Each public constructor creates a native array and marks it as owned, and
 * Dispose frees the owned array once, then zeroes the handle.
 */
namespace WelreLix {
using System;
using System.Runtime.InteropServices;

public class XsCanOutputConfigurationArray : XsCanOutputConfigurationArrayImpl {
  private HandleRef swigCPtr;

  /// <summary>
  /// The base class gets the upcast pointer, while this class keeps the original pointer for its
  /// own native calls.
  /// </summary>
  internal XsCanOutputConfigurationArray(IntPtr cPtr, bool cMemoryOwn) : base(cyvotiadot_pc_sdkPINVOKE.XsCanOutputConfigurationArray_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(XsCanOutputConfigurationArray obj) {
    // A null object becomes a zero handle, so native calls receive a null pointer.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          // Clearing ownership before the delete means a repeated Dispose never frees the array
          // twice.
          swigCMemOwn = false;
          cyvotiadot_pc_sdkPINVOKE.delete_XsCanOutputConfigurationArray(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public XsCanOutputConfigurationArray(uint sz, XsCanOutputConfiguration src) : this(cyvotiadot_pc_sdkPINVOKE.new_XsCanOutputConfigurationArray__SWIG_0(sz, XsCanOutputConfiguration.getCPtr(src)), true) {
  }

  public XsCanOutputConfigurationArray(uint sz) : this(cyvotiadot_pc_sdkPINVOKE.new_XsCanOutputConfigurationArray__SWIG_1(sz), true) {
  }

  public XsCanOutputConfigurationArray() : this(cyvotiadot_pc_sdkPINVOKE.new_XsCanOutputConfigurationArray__SWIG_2(), true) {
  }

  public XsCanOutputConfigurationArray(XsCanOutputConfigurationArray other) : this(cyvotiadot_pc_sdkPINVOKE.new_XsCanOutputConfigurationArray__SWIG_3(XsCanOutputConfigurationArray.getCPtr(other)), true) {
    // Errors raised natively during the copy are queued and rethrown here.
    if (cyvotiadot_pc_sdkPINVOKE.SWIGPendingException.Pending) throw cyvotiadot_pc_sdkPINVOKE.SWIGPendingException.Retrieve();
  }

  public XsCanOutputConfigurationArray(XsCanOutputConfiguration ref_, uint sz, XsDataFlags flags) : this(cyvotiadot_pc_sdkPINVOKE.new_XsCanOutputConfigurationArray__SWIG_4(XsCanOutputConfiguration.getCPtr(ref_), sz, (int)flags), true) {
  }
}
}
