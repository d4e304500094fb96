using System;

namespace WindowsPriderix.Services.Contracts
{
    public interface IConfigurationServiceBase
    {
        void SetStartupPriderixUri(Uri newAddress);

        Uri GetStartupPriderixUri();

        Uri GetHomeUri();

        Uri GetErrorPageUri();

        Uri GetPriderixWebsiteUri();

        Uri GetLogoutPriderixUri();
    }
}
