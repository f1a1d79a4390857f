/*
 * Holds helpers shared by the pages and TenantUtil: finding an embedded resource's full name,
 * classifying a URL against a fixed list of known hosts and paths, and making a single HTTP
 * request that returns the body as text. CallURLAsync reports every failure as null, which
 * TenantUtil turns into an empty URL.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ElveNix
{
    public class Utilities
    {
        public enum httpMethod { GET, PUT, POST, DELETE };
        /// <summary>
        /// Returns the first manifest resource name in this assembly that contains the given text,
        /// or an empty string when none does. The match is by substring, so asking for
        /// 'success.png' finds a name that carries a namespace prefix before it.
        /// </summary>
        public string ReturnResourcePath(string ResourceName)
        {
             
            var assembly = typeof(TenantInputPage).Assembly;
            foreach (var res in assembly.GetManifestResourceNames())
            {
                if (res.Contains(ResourceName))
                {
                    return res;
                }
            }
            return "";
        }

        public static bool IsExternalUrl(string url)
        {

           List<string> whitelist;
            whitelist = new List<string>();
            whitelist.Add("appredirect.aspx");
            whitelist.Add("authenticate.aspx");
            whitelist.Add("wizdomcorsproxy.aspx");
            whitelist.Add("https://login.live.com");
            whitelist.Add("https://login.windows.net");
            whitelist.Add("https://login.microsoftonline.com");
            whitelist.Add("sso-a.example");
            whitelist.Add("sso-b.example");
            whitelist.Add("privacy-policy.truste.com");
            whitelist.Add("tenant-12.example");
            whitelist.Add("sharepoint.com");
            whitelist.Add("adfs.customer-c.example");
            whitelist.Add("sts.customer-d.example");
            whitelist.Add("adfs.customer-e.example");
            whitelist.Add("adfs.customer-f.example");
            whitelist.Add("adfs.prod.customer-g.example");
            whitelist.Add("microsoftstream.com");
            whitelist.Add("delve.office.com");
            whitelist.Add("sts.customer-h.example");
            whitelist.Add("about:blank");
            whitelist.Add("/_forms/default.aspx");
            whitelist.Add(".html");
            whitelist.Add("https://adfs2.corp.example");
            whitelist.Add("assets-yammer.com");
            whitelist.Add("adfs.customer-i.example");
            whitelist.Add("sts.customer-j.example");
            whitelist.Add("dev-local.devhost.example");
            whitelist.Add("app-dev-local.devhost.example");
            whitelist.Add("devhost.example");
            whitelist.Add("https://sts.customer-k.example/adfs");
            whitelist.Add("https://sso2.customer-l.example");
            whitelist.Add("adfs.customer-m.example");
            whitelist.Add("intranet-10.example");
            whitelist.Add("logon.customer-n.example");
            whitelist.Add("federation.customer-n.example/adfs/ls");
            whitelist.Add("federation.customer-n.example/adfs/services/trust");
            whitelist.Add("https://identity.customer-o.example/adfs");
            whitelist.Add("-onmicrosoft-com.prod");
            whitelist.Add("https://device.login.microsoftonline.com");

            whitelist.Add("ttfs.customer-p.example");
            whitelist.Add("customer-q.example");
            whitelist.Add("pingidentity.com");
            whitelist.Add("pingone.com");
            whitelist.Add("https://adfs.customer-r.example/adfs");
            whitelist.Add("https://adfs.customer-r.example/adfs/ls/");
            whitelist.Add("https://sts.customer-s.example/adfs");
            whitelist.Add("https://sts.customer-t.example/adfs/ls/");
            whitelist.Add("https://adfs.customer-u.example");

            foreach (String item in whitelist)
            {
                if (url.ToLower().Contains(item.ToLower()))
                {
                    return false;
                }
            }
            return true;
        }



        /// <summary>
        /// Sends one request and returns the response body when the status is 2xx. A non-success
        /// status or any exception, including network errors, returns null, so callers never see an
        /// exception from here.
        /// </summary>
        public static async Task<string> CallURLAsync(string url, httpMethod method, HttpContent content = null)
        {
            try
            {

                // A new client is created and disposed for each call, so no headers or cookies
                // carry over between requests.
                using (HttpClient httpClient = new HttpClient())
                {
                    HttpResponseMessage response;
                    switch (method)
                    {
                        case httpMethod.PUT:
                            response = await httpClient.PutAsync(url, content);
                            break;

                        case httpMethod.POST:
                            response = await httpClient.PostAsync(url, content);
                            break;

                        // Content is sent only for PUT and POST; GET and DELETE ignore it.
                        case httpMethod.DELETE:
                            response = await httpClient.DeleteAsync(url);
                            break;

                        case httpMethod.GET:
                            response = await httpClient.GetAsync(url);
                            break;

                        // Unreachable for the four named values; any other value cast to the enum
                        // is sent as a GET.
                        default:
                            response = await httpClient.GetAsync(url);
                            break;
                    }
                    if (response.IsSuccessStatusCode)
                    {
                        return await response.Content.ReadAsStringAsync();
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
            return null;
        }







    }

}
