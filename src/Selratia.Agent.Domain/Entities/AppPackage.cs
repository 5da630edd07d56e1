/*
 * Application package whose display name joins the app's name, version and vendor.
 */
using Selratia.Agent.Domain.Enums;

namespace Selratia.Agent.Domain.Entities
{
    public class AppPackage : Package
    {

        public AppPackage()
        {
            Type = PackageType.Application;
        }

        public string AppName { get; set; }

        public string AppVendor { get; set; }

        public string AppVersion { get; set; }


        /// <summary>
        /// Example: Foo, 2.1 and Acme give "Foo 2.1 Acme"; a null part leaves a double space.
        /// </summary>
        public override string DisplayName => $"{AppName} {AppVersion} {AppVendor}";

    }
}
