// Sustituto de System.Deployment.Application.ApplicationDeployment (ver System.Deployment.csproj).
namespace System.Deployment.Application
{
    public class InvalidDeploymentException : SystemException
    {
        public InvalidDeploymentException(string mensaje) : base(mensaje) { }
    }

    public sealed class ApplicationDeployment
    {
        private ApplicationDeployment() { }

        /// <summary>El programa no se ha lanzado desde un despliegue ClickOnce.</summary>
        public static bool IsNetworkDeployed
        {
            get { return false; }
        }

        /// <summary>Como en .NET, sin despliegue ClickOnce no hay despliegue actual.</summary>
        public static ApplicationDeployment CurrentDeployment
        {
            get { throw new InvalidDeploymentException("La aplicación no se ha desplegado por ClickOnce."); }
        }

        public Uri UpdateLocation
        {
            get { return null; }
        }
    }
}
