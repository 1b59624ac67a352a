/*
 * Reports every item under the migrate id "HWSystem" and takes its version from the item's own
 * Version property.
 */
using System;

namespace torneTec.HostCoreServer.HWSystem.Serialization.Migrate
{
    public class Migrator : HostCoreServer.Migrator<ICoreSerializeNode>
    {
        protected override String GetItemMigrateId(ICoreSerializeNode item)
        {
            return "HWSystem";
        }

        protected override int GetItemVersion(ICoreSerializeNode item)
        {
            return item.Version;
        }
    }
}
