/*
 * Declares the fax operations for callers: paged, filtered and sorted fax listing, sending a fax,
 * and a subscriptions query exposing a Subscriptions property.
 */
using velneTo.DataAcessLayer;
using velneTo.Model;
using System.Threading.Tasks;
using static System.Net.Mime.MediaTypeNames;

namespace velneTo.BusinessLogicLayer
{
    public interface IFaxService
    {
        Task<GetFaxesResponseModel> GetFaxesAsync(int pageNumber, int pageSize, string status, string search, string sortOrder);
        Task<SendFaxResult> SendFaxAsync(SendFaxRequestModel sendRequest);
        Task<bool> GetSubscriptionsAsync();
        /// <summary>
        /// Nothing in the contract ties this property's value to calling GetSubscriptionsAsync.
        /// </summary>
        Model.SubscriptionsResponse Subscriptions { get; }
     }
}
