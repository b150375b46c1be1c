/*
 * An empty request type with no data members of its own.
 */
namespace CalriRen.Services.Contracts
{
    public class BaseReportRequest
    {

    }
}
