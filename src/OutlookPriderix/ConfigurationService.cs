/*
 * Supplies the web addresses the hosted browser loads and keeps a startup address in user
 * settings. Until an address is saved, the startup address falls back to the home address. A new
 * address is stored only when it differs from the current one and its host is the service domain
 * itself or one of its subdomains.
 */
using System;
using WindowsPriderix.Services.Contracts;

namespace OutlookPriderix
{
    class ConfigurationService : IConfigurationServiceBase
    {
        public void SetStartupPriderixUri(Uri newAddress)
        {
            if (newAddress == null) return;
            // Addresses are compared by AbsoluteUri, so passing the current address again writes
            // nothing to settings.
            if (GetStartupPriderixUri() == null || newAddress.AbsoluteUri != GetStartupPriderixUri().AbsoluteUri)
            {
                var host = newAddress.Host.ToLower();
                // The suffix check includes the leading dot, so a subdomain passes, but a host
                // that merely ends with the same letters without the dot is rejected.
                if (host != "priderix.com" && !host.EndsWith(".priderix.com")) return;
                Properties.Settings.Default.StartupPriderixUri = newAddress;
                Properties.Settings.Default.Save();
            }
        }

        public Uri GetStartupPriderixUri()
        {
            var uri = Properties.Settings.Default.StartupPriderixUri;
            if (uri != null)
                return uri;
            return GetHomeUri();
        }

        public Uri GetHomeUri()
        {
            return new Uri("http://outlook.priderix.com/?mini=1");
        }

        public Uri GetErrorPageUri()
        {
            return new Uri("http://outlook.priderix.com/?mini=1");
        }

        public Uri GetPriderixWebsiteUri()
        {
            return new Uri("http://win.priderix.com");
        }

        public Uri GetLogoutPriderixUri()
        {
            return new Uri("https://priderix.com/Users/logout?mini=1");
        }
    }
}
