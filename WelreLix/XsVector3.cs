/*
 * Wraps a native three-component vector in a managed object and routes each operation through the
 * PINVOKE class by handle. Constructors create native vectors that the wrapper owns and deletes on
 * Dispose, while zero3 wraps one it does not own.
 */
namespace WelreLix {
using System;
using System.Runtime.InteropServices;

public class XsVector3 : XsVector {
  private HandleRef swigCPtr;

  /// <summary>
  /// The base class receives the upcast pointer, and this class keeps the original pointer for its
  /// own native calls.
  /// </summary>
  internal XsVector3(IntPtr cPtr, bool cMemoryOwn) : base(cyvotiadot_pc_sdkPINVOKE.XsVector3_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(XsVector3 obj) {
    // A null wrapper becomes a zero handle, so native calls receive a null pointer.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          // Clearing the flag before deleting means a repeated Dispose cannot free the native
          // vector twice.
          swigCMemOwn = false;
          cyvotiadot_pc_sdkPINVOKE.delete_XsVector3(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public XsVector3() : this(cyvotiadot_pc_sdkPINVOKE.new_XsVector3__SWIG_0(), true) {
  }

  public XsVector3(XsVector3 other) : this(cyvotiadot_pc_sdkPINVOKE.new_XsVector3__SWIG_1(XsVector3.getCPtr(other)), true) {
    // Native errors are queued during the call and rethrown here as managed exceptions.
    if (cyvotiadot_pc_sdkPINVOKE.SWIGPendingException.Pending) throw cyvotiadot_pc_sdkPINVOKE.SWIGPendingException.Retrieve();
  }

  public XsVector3(XsVector other) : this(cyvotiadot_pc_sdkPINVOKE.new_XsVector3__SWIG_2(XsVector.getCPtr(other)), true) {
    if (cyvotiadot_pc_sdkPINVOKE.SWIGPendingException.Pending) throw cyvotiadot_pc_sdkPINVOKE.SWIGPendingException.Retrieve();
  }

  public XsVector3(double x, double y, double z) : this(cyvotiadot_pc_sdkPINVOKE.new_XsVector3__SWIG_3(x, y, z), true) {
  }

  public static XsVector3 zero3() {
    // Passing false means disposing this wrapper never deletes the native vector.
    return new XsVector3(cyvotiadot_pc_sdkPINVOKE.XsVector3_zero3(), false);
  }

  public void assign(uint sz, SWIGTYPE_p_double src) {
    cyvotiadot_pc_sdkPINVOKE.XsVector3_assign__SWIG_0_0(swigCPtr, sz, SWIGTYPE_p_double.getCPtr(src));
  }

  public void assign(double x, double y, double z) {
    cyvotiadot_pc_sdkPINVOKE.XsVector3_assign__SWIG_1(swigCPtr, x, y, z);
  }

}

}
