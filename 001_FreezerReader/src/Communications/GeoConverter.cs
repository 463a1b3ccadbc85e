/*
 * Converts a position to an address and an address to a position. Both calls go through
 * ExecRestRequest, so the retry and token renewal apply to them. AddressGet takes the first result
 * and picks address parts by component type. PositionGet maps the first result to coordinates or
 * to an error code.
 */
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using static FreezerReader.DataTypes;

namespace FreezerReader.Communications
{
    /// <summary>
    /// Address from a position and position from an address, through the server's geocoding routes
    /// (answers shaped as a Google geocoding result, with the server's result code).
    /// </summary>
    public static class GeoConverter
    {
        /// <summary>
        /// Newtonsoft honours DataContract: only DataMember members are read, and the internal
        /// field is filled despite its access.
        /// </summary>
        [DataContract]
        private class GeoReply : DefaultResponse
        {
            [DataMember] internal GeoService[] results;
        }

        public static async Task<LocationsInfoResponse> AddressGet(decimal lat, decimal lng)
        {
            // Invariant formatting keeps "." as the decimal mark; under pt-PT the current culture
            // would give "38,7" instead of "38.7".
            var reply = await ExecRestRequest.ExecAsync(() => RestRequests.DeleteGet<GeoReply>(RestCommands.GetAddressByPos, PersistentData.GetToken(),
                lat.ToString(CultureInfo.InvariantCulture), lng.ToString(CultureInfo.InvariantCulture)));
            // No reply, a non-OK code and an empty or missing result list all give the same null,
            // so the caller cannot tell them apart.
            if (reply?.result != ErrorCode.E_OK || !(reply.results?.Length > 0))
            {
                return null;
            }
            GeoService place = reply.results[0];
            // Gives the long_name of the first component whose types include the given type, or
            // null. For example, "postal_code" yields the zip text.
            string Part(string type) => place.address_components?.FirstOrDefault(part => part.types?.Contains(type) == true)?.long_name;
            // If the result carries no geometry, the coordinates fall back to the lat and lng that
            // were asked about.
            return new LocationsInfoResponse
            {
                Local = new LocationsDevice
                {
                    StreetName = Part("route"), Building = Part("street_number"), Floor = Part("subpremise"), Locality = Part("locality"),
                    ZipCode = Part("postal_code"), Country = Part("country"),
                    Latitude = place.geometry?.location?.lat ?? lat, Longitude = place.geometry?.location?.lng ?? lng
                }
            };
        }

        internal static async Task<GeoConvResult> PositionGet(string street, string building, string locality, string zip)
        {
            // Each address part becomes a path segment; RestRequests sends an empty or null part
            // as "-".
            var reply = await ExecRestRequest.ExecAsync(() => RestRequests.DeleteGet<GeoReply>(RestCommands.GetPosByAddress, PersistentData.GetToken(),
                street, building, locality, zip));
            if (reply == null)
            {
                return new GeoConvResult { result = ErrorCode.E_HTTP_ERROR };
            }
            GeoService place = reply.results?.FirstOrDefault();
            // A non-OK server code is passed through unchanged. An OK reply without a location
            // becomes E_INVALID_LOCATION.
            if (reply.result != ErrorCode.E_OK || place?.geometry?.location == null)
            {
                return new GeoConvResult { result = reply.result != ErrorCode.E_OK ? reply.result : ErrorCode.E_INVALID_LOCATION };
            }
            return new GeoConvResult
            {
                result = ErrorCode.E_OK,
                formatedAddress = place.formatted_address,
                latitude = place.geometry.location.lat,
                longitude = place.geometry.location.lng
            };
        }
    }
}
