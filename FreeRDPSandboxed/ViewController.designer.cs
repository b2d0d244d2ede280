using System.CodeDom.Compiler;
using AppKit;
using Foundation;

namespace FreeRDPSandboxed
{
	[Register("ViewController")]
	partial class ViewController
	{
		void ReleaseDesignerOutlets ()
		{
			
		}
	}
}
