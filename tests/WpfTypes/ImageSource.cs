// Test-only type shim, not a stand-in for WPF: `dynamic` operations on a channel make the C# runtime
// binder read every constructor of its type, and DeviceChannel's constructors name ImageSource,
// which WPF's PresentationCore holds and .NET on Linux lacks. The tests load this assembly in its
// place (TestEnvironment.Init); no test creates or uses an image.
namespace System.Windows.Media
{
    public abstract class ImageSource
    {
    }
}
