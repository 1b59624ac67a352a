/*
 * Declares a callback that receives a ModulePosition and returns nothing.
 */
using torneTec.HostCoreServer.HWSystem.Frame;

namespace torneTec.HostCoreServer.HWSystem.Serialization
{
    public delegate void SelectDelegate(ModulePosition position);
}
