/*
 * Resolves a company ID to the web app URL the app should load. A fixed list of TenantItem name
 * and URL pairs is checked first, case-insensitively; names not in it are looked up through the
 * licence portal's getmobileappurl endpoint. checkName answers whether a name resolves. getUrl
 * returns the URL for the saved tenant and caches it in Preferences under the mobileAppUrl key, so
 * later calls skip both lookups.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ElveNix
{
    internal class TenantValidationBehavior : Behavior<Entry>
    {
        public TenantValidationBehavior()
        {
        }
    }


    public static class TenantUtil
    {
        /// <summary>
        /// Holds only TenantItem objects; lookups return the first entry whose name matches, so a
        /// name listed twice resolves to its earliest URL.
        /// </summary>
        public static readonly ArrayList tenantNames;
        public const string PreferencesKeyTenantName = "tenantName";
        public const string PreferencesKeyMobileAppUrl = "mobileAppUrl";
        // The licence portal's address; ELVENIX_LICENSE_PORTAL points it elsewhere.
        public static string LicensePortalUrl { get; set; } = Environment.GetEnvironmentVariable("ELVENIX_LICENSE_PORTAL") ?? "https://licenseportal.example";

        static TenantUtil()
        {
            tenantNames = new ArrayList();
            tenantNames.Add(new TenantItem("prinovex", "https://tenant-1.example/sites/wizdommobileapp/index.html"));
            tenantNames.Add(new TenantItem("wizdomonprem", "https://dev-local.devhost.example/sites/dev-local/index.html"));
            tenantNames.Add(new TenantItem("trywizdombralerix", "https://tenant-2.example/sites/mobileapp/index.html"));
            tenantNames.Add(new TenantItem("jalvalix", "https://tenant-3.example/sites/wizdommobileapp/index.html"));
            tenantNames.Add(new TenantItem("cfwizdom", "https://tenant-3.example/sites/MeldeviaDemo/index.html"));
            tenantNames.Add(new TenantItem("ipidemo", "https://tenant-4.example/sites/wizdommobileapp/index.html"));
            tenantNames.Add(new TenantItem("ipi", "https://tenant-5.example/sites/intranetmobile/index.html"));
            tenantNames.Add(new TenantItem("brarivik", "https://tenant-6.example/sites/Wizdommobileapp/index.html"));
            tenantNames.Add(new TenantItem("selrofen", "https://tenant-7.example/sites/wizdommobile/index.html"));
            tenantNames.Add(new TenantItem("wizdomenttest", "https://tenant-8.example/sites/meldevia/index.html"));
            tenantNames.Add(new TenantItem("sogetiexperience", "https://tenant-9.example/sites/meldevia-mobile/index.html"));
            tenantNames.Add(new TenantItem("cfwizdom", "https://tenant-3.example/sites/MeldeviaDemo/index.html"));
            tenantNames.Add(new TenantItem("evnenor", "https://intranet-10.example/sites/gj-mobile/index.html"));
            tenantNames.Add(new TenantItem("syterio", "https://intranet-10.example/sites/us-mobile/index.html"));
            tenantNames.Add(new TenantItem("vienna", "https://tenant-11.example/sites/wizdommobile/index.html"));
            tenantNames.Add(new TenantItem("viennatest", "https://test.tenant-11.example/sites/wizdommobile/index.html"));
        }

        public static async Task<bool> checkName(string input)
        {
            foreach (TenantItem item in tenantNames)
            {
                // Both sides are lower-cased, so 'Abc' and 'abc' match the same entry.
                if (input.ToLower().Equals(item.Name.ToLower()))
                {
                    return true;
                }
            }

            // Only reached when no listed name matches; any non-empty portal answer counts as
            // valid, and a failed call yields an empty string and so false.
            return !String.IsNullOrEmpty(await GetMobileAppUrlFromLicensePortalAsync(input));
        }

        public static async Task<string> GetMobileAppUrlFromLicensePortalAsync(string companycode)
        {
            try
            {
                // The portal replies with a JSON string literal, which is decoded to plain text. A
                // null body from a failed or non-success call becomes the literal for an empty
                // string, so the result is empty rather than an exception. The company code is
                // URL-encoded so spaces or slashes stay within one path segment.
                return JsonConvert.DeserializeObject<string>(await Utilities.CallURLAsync($"{LicensePortalUrl}/api/functions/getmobileappurl/{WebUtility.UrlEncode(companycode)}", Utilities.httpMethod.GET, null) ?? "\"\"");
            }
            catch (Exception)
            {
                // Malformed JSON or any other failure also reads as no URL.
                return "";
            }
        }

        public static string getUrl()
        { 
            // A cached URL wins over every lookup, so changing tenantName alone does not change
            // the result while mobileAppUrl is set.
            string storedUrl = Preferences.Get(PreferencesKeyMobileAppUrl, "");
            if (!String.IsNullOrEmpty(storedUrl))
            {
                return storedUrl;
            }
            string tenantName = Preferences.Get(PreferencesKeyTenantName, "");

            if (String.IsNullOrEmpty(tenantName))
            {
                return "";
            }

            foreach (TenantItem item in tenantNames)
            {
                if (tenantName.ToLower().Equals(item.Name.ToLower()))
                {
                    Preferences.Set(PreferencesKeyMobileAppUrl, item.Url);
                    return item.Url;
                }
            }

            // Blocks until the portal lookup completes; an empty answer is not cached, so the next
            // call asks again.
            string mobileappUrl = TenantUtil.GetMobileAppUrlFromLicensePortalAsync(tenantName).Result;
            if (!String.IsNullOrEmpty(mobileappUrl))
            {
                Preferences.Set(PreferencesKeyMobileAppUrl, mobileappUrl);
                return mobileappUrl;
            }
            return "";
        }
    }

    public class TenantItem {

        public TenantItem(string name, string url)
        {
            this.Name = name;
            this.Url = url;
        }

        public string Name {get;set;}
        public string Url {get;set;}
    }
}
