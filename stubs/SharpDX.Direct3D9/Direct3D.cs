// Stand-in for SharpDX.Direct3D9, the Direct3D 9 device API, which NuGet here does not serve.
// It reports no hardware device, so callers fall back to software rendering.
using System;

namespace SharpDX.Direct3D9
{
    public enum DeviceType
    {
        Hardware = 1,
        Reference = 2
    }

    public class Capabilities
    {
        public DeviceType DeviceType { get; set; }
    }

    public class Direct3D : IDisposable
    {
        public Capabilities GetDeviceCaps(int adapter, DeviceType deviceType) =>
            new Capabilities { DeviceType = DeviceType.Reference };

        public void Dispose()
        {
        }
    }
}
