// Stand-in for System.Deployment (ClickOnce), which Mono does not provide: outside a ClickOnce
// deployment, as everywhere here, CurrentDeployment throws InvalidDeploymentException.
using System;

namespace System.Deployment.Application
{
    public class InvalidDeploymentException : SystemException
    {
        public InvalidDeploymentException(string message) : base(message)
        {
        }
    }

    public sealed class ApplicationDeployment
    {
        private ApplicationDeployment()
        {
        }

        public static ApplicationDeployment CurrentDeployment =>
            throw new InvalidDeploymentException("Application identity is not set.");

        public Version CurrentVersion { get; }
    }
}
