/*
 * Carries the newly active tenant, or null when none is active.
 */
using System;
using Xbim.Flex.Client;

namespace Flex.Desktop.Common
{
    public class TenantChangedEventArgs : EventArgs
    {
        public Tenant ActiveTenant;
    }
}
