/*
 * Data-layer fax contract whose members match IFaxService's: paged listing with status, search and
 * sort, sending, and subscriptions.
 */
using velneTo.Model;
using System.Threading.Tasks;

namespace velneTo.DataAcessLayer
{
    public interface IFaxRepository 
    {
        Task<GetFaxesResponseModel> GetFaxesAsync(int pageNumber, int pageSize, string status, string search, string sortOrder);
        Task<bool> GetSubscriptionsAsync();
        Task<SendFaxResult> SendFaxAsync(SendFaxRequestModel sendRequest);
        SubscriptionsResponse Subscriptions { get; }
        
    }
}
