/*
 * Resolves the platform IGpsCoordinates implementation through Prism's dependency service and
 * forwards coordinate requests to it.
 */
using Prism.Services;

namespace FreezerReader
{
    public class GetDeviceCoordinates
    {
        /// <summary>
        /// Static: each new instance replaces the implementation all instances use.
        /// </summary>
        static IGpsCoordinates GpsService;

        public GetDeviceCoordinates(IDependencyService depService)
        {
            GpsService = depService.Get<IGpsCoordinates>();
        }

        public GpsData GetCoordinates()
        {
            return GpsService.GetCoordinates();
        }
    }
}
