/*
 * Wraps a native integer array in a managed class. Each public constructor calls a native factory
 * and passes the returned pointer, marked as owned, to the internal constructor. That constructor
 * gives the base an upcast pointer and keeps the raw one. Dispose frees the native object only
 * when this wrapper owns it, then clears the handle so a later call skips the delete.
 */
namespace WelreLix {
    using System;
    using System.Runtime.InteropServices;
    
    public class XsIntArray : XsIntArrayImpl {
        private HandleRef swigCPtr;
        
        /// <summary>
        /// The base class receives the upcast pointer, while this class keeps the raw pointer for
        /// its own native calls.
        /// </summary>
        internal XsIntArray(IntPtr cPtr, bool cMemoryOwn) : base(cyvotiadot_pc_sdkPINVOKE.XsIntArray_SWIGUpcast(cPtr), cMemoryOwn) {
            swigCPtr = new HandleRef(this, cPtr);
        }
        
        internal static HandleRef getCPtr(XsIntArray obj) {
            // A null wrapper maps to a zero handle, so native code receives a null pointer.
            return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }
        
        protected override void Dispose(bool disposing) {
            lock(this) {
                if (swigCPtr.Handle != IntPtr.Zero) {
                    if (swigCMemOwn) {
                        // Ownership is cleared before the delete call, so the native object is
                        // released at most once here.
                        swigCMemOwn = false;
                        cyvotiadot_pc_sdkPINVOKE.delete_XsIntArray(swigCPtr);
                    }
                    swigCPtr = new HandleRef(null, IntPtr.Zero);
                }
                base.Dispose(disposing);
            }
        }
        
        public XsIntArray(uint sz, SWIGTYPE_p_int src) : this(cyvotiadot_pc_sdkPINVOKE.new_XsIntArray__SWIG_0(sz, SWIGTYPE_p_int.getCPtr(src)), true) {
        }
        
        public XsIntArray(uint sz) : this(cyvotiadot_pc_sdkPINVOKE.new_XsIntArray__SWIG_1(sz), true) {
        }
        
        public XsIntArray() : this(cyvotiadot_pc_sdkPINVOKE.new_XsIntArray__SWIG_2(), true) {
        }
        
        public XsIntArray(XsIntArray other) : this(cyvotiadot_pc_sdkPINVOKE.new_XsIntArray__SWIG_3(XsIntArray.getCPtr(other)), true) {
            // An error raised inside the native copy is only recorded as pending, so it is checked
            // and rethrown here.
            if (cyvotiadot_pc_sdkPINVOKE.SWIGPendingException.Pending) throw cyvotiadot_pc_sdkPINVOKE.SWIGPendingException.Retrieve();
        }
        
        /// <summary>
        /// The flags enum crosses to native code as its int value.
        /// </summary>
        public XsIntArray(SWIGTYPE_p_int ref_, uint sz, XsDataFlags flags) : this(cyvotiadot_pc_sdkPINVOKE.new_XsIntArray__SWIG_4(SWIGTYPE_p_int.getCPtr(ref_), sz, (int)flags), true) {
        }
    }
}
