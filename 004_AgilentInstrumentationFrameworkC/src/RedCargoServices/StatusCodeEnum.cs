/*
 * Standard HTTP status codes with their numeric values, so a cast gives the number held in
 * RedCargoWebResponse.statusCode.
 */
namespace Agilent.Instrumentation.Framework.Core.RedCargoServices
{
    public enum StatusCodeEnum
    {
        OK = 200,
        CREATED = 201,
        BAD_REQUEST = 400,
        UNAUTHORIZED = 401,
        FORBIDDEN = 403,
        NOT_FOUND = 404,
        INTERNAL_SERVER_ERROR = 500
    }
}
