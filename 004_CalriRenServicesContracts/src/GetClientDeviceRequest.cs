/*
 * Asks for a device by the integer ID inherited from BaseRequest.
 */
namespace CalriRen.Services.Contracts
{
    public class GetClientDeviceRequest : BaseRequest
    {
        
    }
}
