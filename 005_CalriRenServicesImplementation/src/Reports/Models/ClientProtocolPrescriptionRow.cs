/*
 * Declares an empty report row type that has no properties.
 */
namespace CalriRen.Services.Implementation.Reports.Models
{
    public class ClientProtocolPrescriptionRow
    {
    }
}
