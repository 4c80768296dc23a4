/*
 * Keeps the list of workspaces the signed-in user may administer or publish to, together with the
 * one chosen as active, and reloads both when LogInService reports a change of sign-in state.
 * ResetTenant fills Tenants from the API, creates a default workspace when there is none and then
 * picks the earliest joined one; signing out empties the list. SetActiveTenant accepts only a
 * member of the current list, matched by TenantId, and raises ActiveTenantChanged with a null
 * sender.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xbim.Flex.Client;

namespace Flex.Desktop.Common
{
    public static class TenantService
    {
        static TenantService()
        {
            // IsLoading starts true and is cleared when a signed-in reset finishes; a signed-out
            // reset leaves it unchanged.
            IsLoading = true;
        }

        public static IEnumerable<Tenant> Tenants { get; private set; }
        public static Tenant ActiveTenant { get; private set; }
        public static bool IsLoading { get; private set; }

        public static event Action<object, TenantChangedEventArgs> ActiveTenantChanged;

        private static void OnTenantChanged(TenantChangedEventArgs e) => ActiveTenantChanged?.Invoke(null, e);

        private static async Task LogInService_LoggedInStatusChangedAsync(object sender, LoginServiceChangeEventArgs e)
        {
            await ResetTenant(e.IsLoggedIn).ConfigureAwait(false);
        }

        public static async Task ResetTenant(bool isLoggedIn)
        {
            if (isLoggedIn)
            {
                try
                {
                    IsLoading = true;
                    // reset the tenant
                    var api = LogInService.Api();
                    Tenants = (await GetTenants(api).ConfigureAwait(false)).Value;

                    if (Tenants.Count() == 0)
                    {
                        // if there are no tenants, create a default one
                        var tenant = new TenantCreate() { Name = LogInService.UserName + "'s workspace" };
                        // The new workspace is named from the user's name claim, so a name claim
                        // of X gives "X's workspace".
                        await api.Tenants_PostAsync(tenant).ConfigureAwait(false);
                        // Refetching lets the created workspace take part in the selection below,
                        // which sorts by join time; OrderBy is stable, so ties keep the API's name
                        // order, and an empty list sets no tenant.
                        Tenants = (await GetTenants(api).ConfigureAwait(false)).Value;
                    }

                    // select the first joined tenant
                    SetActiveTenant(Tenants.OrderBy(t => t.DateJoined).FirstOrDefault());
                }
                finally
                {
                    // Cleared even when a call throws, while the exception itself still reaches
                    // the caller.
                    IsLoading = false;
                }
            }
            else
            {
                Tenants = new List<Tenant>();
                SetActiveTenant(null);
            }
        }

        private static async Task<ODataListResponseOfTenant> GetTenants(FlexAPI api)
        {
            return await api.Tenants_GetAsync(expand: "ClientApps($expand=SubscriptionPlan;$filter=ClientId eq 'flex.revit')",
                    filter: "Role eq 'Administrator' or Role eq 'Publisher'",
                    orderby: "Name"
                ).ConfigureAwait(false);
        }

        /// <summary>
        /// Null always succeeds; any other tenant must be in Tenants, which stays null until
        /// ResetTenant first runs, so earlier calls with a tenant fail.
        /// </summary>
        public static void SetActiveTenant(Tenant tenant)
        {
            if (tenant == null)
            {
                ActiveTenant = null;
                OnTenantChanged(new TenantChangedEventArgs() { ActiveTenant = null });
                return;
            }

            if (Tenants.Contains(tenant, new TenantComparer()))
            {
                ActiveTenant = tenant;
                OnTenantChanged(new TenantChangedEventArgs() { ActiveTenant = tenant });
                return;
            }
            throw new Exception("Not a valid Tenant");
        }


        /// <summary>
        /// Fetches one tenant by id with a fresh client, whether or not it is in Tenants, and
        /// throws when nobody is signed in.
        /// </summary>
        public static async Task<Tenant> GetTenant(Guid tenantId)
        {
            if (LogInService.IsLoggedIn)
                return await FlexService.GetFlexApi(LogInService.AccessToken).Tenants_GetAsync(tenantId).ConfigureAwait(false);
            throw new Exception("User not signed-in");
        }
    }

    class TenantComparer : IEqualityComparer<Tenant>
    {
        /// <summary>
        /// Two tenants are equal when their ids match, whatever their other fields.
        /// </summary>
        public bool Equals(Tenant x, Tenant y)
        {
            return x.TenantId == y.TenantId;
        }

        public int GetHashCode(Tenant obj)
        {
            return obj.GetHashCode();
        }
    }
}
