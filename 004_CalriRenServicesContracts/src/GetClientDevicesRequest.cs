/*
 * An empty request type with no members and no base class.
 */
namespace CalriRen.Services.Contracts
{
    public class GetClientDevicesRequest
    {

    }
}
