// Stand-in for ClickOnce (System.Deployment.Application.ApplicationDeployment): Mono's
// System.Deployment.dll is empty. The program is never network-deployed here.
using System;

namespace System.Deployment.Application
{
    public sealed class ApplicationDeployment
    {
        public static bool IsNetworkDeployed
        {
            get { return false; }
        }

        public static ApplicationDeployment CurrentDeployment
        {
            get { return new ApplicationDeployment(); }
        }

        public Version CurrentVersion
        {
            get { return typeof(ApplicationDeployment).Assembly.GetName().Version; }
        }
    }
}
