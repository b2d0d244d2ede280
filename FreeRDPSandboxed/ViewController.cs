using AppKit;
using Foundation;
using ObjCRuntime;

namespace FreeRDPSandboxed
{
    public partial class ViewController : NSViewController
    {
        #region Constructors

        // Called when created from unmanaged code
        protected ViewController(NativeHandle handle) : base(handle)
        {
        }
        #endregion
    }
}
